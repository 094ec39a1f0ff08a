/*
 * Registers the save-game browsing subscreens, most under "Game Data" and preferences at the top
 * level, then asks the base to build their buttons.
 */
using Rebar;
using Rebar.Util;
using Rebar.Util.DesignConsole;
using UnityEngine;

public class DesignConsoleBrowseUserDataScreen : DesignConsoleBrowseSaveGameDataScreen
{
	public DesignConsoleBrowseUserDataScreen( SaveGame saveGame ) : base( saveGame, "Browse User Data" )
	{
		// Screens
		AddSubscreen( typeof( DesignConsoleBrowseCurrencyDataScreen ), "Game Data", "Currency Data" );
		AddSubscreen( typeof( DesignConsoleBrowseExpirablesDataScreen ), "Game Data", "Expirable Data" );
		AddSubscreen( typeof( DesignConsoleBrowseInventoryDataScreen ), "Game Data", "Inventory Data" );
		// Both challenge screens share the extra "Challenge Data" step, which groups them beneath
		// one entry.
		AddSubscreen( typeof( DesignConsoleBrowseActiveChallengeDataLevelSelectScreen ), "Game Data", "Challenge Data", "Active Challenges" );
		AddSubscreen( typeof( DesignConsoleBrowseCompletedChallengeLevelSelectDataScreen ), "Game Data", "Challenge Data", "Completed Challenges" );
		AddSubscreen( typeof( DesignConsoleBrowseScheduleDataScreen ), "Game Data", "Schedule Data" );
		AddSubscreen( typeof( DesignConsoleBrowseLocationDataSelectLocationScreen ), "Game Data", "Location Data" );
		AddSubscreen( typeof( DesignConsoleBrowseStatsDataScreen ), "Game Data", "Stats Data" );
		AddSubscreen( typeof( DesignConsoleBrowseAchievementsDataScreen ), "Game Data", "Achievements Data" );
		AddSubscreen( typeof( DesignConsoleBrowsePreferencesDataScreen ), "Preferences Data" );

		// Called after every AddSubscreen, so all registrations exist when the buttons are added.
		AddSubscreenButtons();
	}
}
