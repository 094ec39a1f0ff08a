/*
 * Possible outcomes of redeeming a promo code, with Success listed first.
 */
namespace Rebar.Saving
{
	public enum PromoCodeResult
	{
		Success,
		AlreadyRedeemedLocally,
		AlreadyRedeemedRemote,
		Unavailable,
		InvalidCode,
		Inactive,
		Expired
	}
}
