/*
 * Tracks when a free gift can be claimed, using schedule data stored in the save game. ClaimGift
 * awards premium currency and pushes the next gift time further out along an escalating interval
 * table.
 */
using System;
using Rebar.Util;
using Rebar.RebarDebug;

public class GiftManager
{
	private ScheduleData scheduleData;	
	private SaveGame SaveGame;

	private readonly int[] DefaultGiftIntervals = new int[] { 30, 60, 120, 300, 600, 1800, 3600, 7200, 14400, 28800, 57600 };

	public GiftManager(SaveGame saveGame)
	{
		this.scheduleData = saveGame.GameData.ScheduleData;
		this.SaveGame = saveGame;
	}

	public DateTime NextGiftTime
	{
		get
		{
			return this.scheduleData.NextFreeGiftTime;
		}
	}

	public bool GiftAvailable
	{
		get { return (this.scheduleData.NextFreeGiftTime < GameTime.Now); }
	}

	public int ClaimGift()
	{
		// A catalog value overrides the random fallback of 80 to 119.
		int giftAmount = (int)Catalog.Instance.GetValue("FreeGiftAmount", null, UnityEngine.Random.Range(80, 120));

		SaveGame.Currency.GetCurrency (CurrencyType.Premium).AwardInGame (giftAmount, "gift");
		// Clamped to the last index, so from the eleventh claim on the interval stays at 57600
		// seconds.
		int claimIndex = Math.Min (scheduleData.FreeGiftsClaimed,  DefaultGiftIntervals.Length-1);

		scheduleData.NextFreeGiftTime = GameTime.Now.AddSeconds( Catalog.Instance.GetValue( "FreeGiftInterval", null, DefaultGiftIntervals[ claimIndex] ) );
		scheduleData.FreeGiftsClaimed++;

		return giftAmount;
	}
}
