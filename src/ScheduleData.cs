/*
 * Serializable record of gift, trial, ad and boost timing state for a save; the TrivialValue
 * attributes carry the same defaults the fields start with.
 */
using System;
using Rebar;
using Rebar.Saving;

[Serializable]
public class ScheduleData : ReflectionSerializable {
	private const int InitialNextTrialGameCount = 2;
	
	// gifts
	public DateTime NextFreeGiftTime;
	[TrivialValue(InitialNextTrialGameCount)]
	public int NextTrialGameCount = InitialNextTrialGameCount;
	public DateTime NextAdTime;

	// counters
	public int FreeGiftsClaimed;
	[TrivialValue(-1)]
	public int ExpireTrialGameCount = -1;
	public int LastBoostGameCount;
	public DateTime LastBoostGameStartTime = default(DateTime);
	public int StaticAdsShown;
}
