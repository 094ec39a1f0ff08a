/*
 * Edits the save game's schedule data in place. It shows a live free-gift time, date editors for
 * the gift, last-boost and ad times, and integer sliders. Each slider range is worked out once
 * from the current values and the games-played count, so the ranges do not move when another
 * slider changes.
 */
using Rebar;
using Rebar.Util;
using Rebar.Util.DesignConsole;
using UnityEngine;

public class DesignConsoleBrowseScheduleDataScreen : DesignConsoleScreen
{	
	public DesignConsoleBrowseScheduleDataScreen( SaveGame saveGame ) : base( "Schedule Data" )
	{
		ScheduleData scheduleData = saveGame.GameData.ScheduleData;

		AddText( () => "NextFreeGiftTime: " + scheduleData.NextFreeGiftTime );
		AddButton( "Edit Next Free Gift Time", DesignConsoleEditDateTimeScreen.PushEditDateTimeScreen( getter => getter( ref scheduleData.NextFreeGiftTime ), "Edit Next Free Gift Time" ) );
		// The top of the range is at least 10 and never below the stored count, so a count above
		// 10 can still be reached.
		AddIntSlider( "Free Gifts Claimed", 0, Mathf.Max( scheduleData.FreeGiftsClaimed, 10 ), scheduleData.FreeGiftsClaimed, f => scheduleData.FreeGiftsClaimed = (int) f );

		int gamesPlayed = saveGame.Stats.Data.GamesPlayedCount;
		// Example: with 20 games played and a stored value of 5, the range is 5 to 30, so a value
		// that has already passed is still shown.
		AddIntSlider("Next Free Trial Game Count", Mathf.Min( gamesPlayed + 1, scheduleData.NextTrialGameCount ), Mathf.Max( gamesPlayed + 10, scheduleData.NextTrialGameCount ), scheduleData.NextTrialGameCount, f => scheduleData.NextTrialGameCount = (int)f );

		// Example: 20 played, next trial at 25 and expiry at 40 give a minimum of 26, a lower
		// bound of min(26, 40) = 26 and an upper bound of max(36, 40) = 40.
		int expireTrialMin = Mathf.Max( gamesPlayed + 1, scheduleData.NextTrialGameCount + 1 );
		int expireTrialMax = Mathf.Min( expireTrialMin, scheduleData.ExpireTrialGameCount );
		AddIntSlider( "Expire Trial Game Count", expireTrialMax, Mathf.Max(expireTrialMin + 10, scheduleData.ExpireTrialGameCount), scheduleData.ExpireTrialGameCount, f => scheduleData.ExpireTrialGameCount = (int) f);

		// Example: a last boost at game 18 with 20 played gives a range of 10 to 20.
		int lastBoostMin = Mathf.Min( scheduleData.LastBoostGameCount, gamesPlayed - 10 );
		int lastBoostMax = Mathf.Max( scheduleData.LastBoostGameCount, gamesPlayed );
		AddIntSlider( "Last Boost Game", lastBoostMin, lastBoostMax, scheduleData.LastBoostGameCount, f => scheduleData.LastBoostGameCount = (int) f );
		AddButton( "Edit Last Boost Game Time", DesignConsoleEditDateTimeScreen.PushEditDateTimeScreen( f => f( ref scheduleData.LastBoostGameStartTime ), "Edit Last Boosted Game Time" ) );
		AddButton( "Edit Next Ad Time", DesignConsoleEditDateTimeScreen.PushEditDateTimeScreen( getter => getter( ref scheduleData.NextAdTime ), "Edit Next Ad Time" ) );
		AddToggle( "Quick Local Notifications", GameplayConfigurationConstants.Instance.NotificationsImmediate, value => GameplayConfigurationConstants.Instance.NotificationsImmediate = value );
	}
	
}
