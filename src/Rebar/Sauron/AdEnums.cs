/*
 * Enums for ad load failure kinds, incentivized ad outcomes and analytics ad categories.
 */
namespace Rebar.Sauron
{
	public enum AdLoadFailureType
	{
		NotFilled,
		MiscFail
	}

	public enum IncentivizedAdResult
	{
		Canceled,
		ContentUnavailable,
		NotCompleted,
		Completed,
		TimedOut
	}

	public enum AnalyticsAdCategory
	{
		Banner,
		Interstitial,
		Incentivized,
		Promotional
	}
}
