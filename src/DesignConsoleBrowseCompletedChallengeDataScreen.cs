using Rebar.Common;
using Rebar.Util.DesignConsole;
using UnityEngine;

/// <summary>
/// The number of challenges completed at one location (the location's challenge rank).
/// </summary>
public class DesignConsoleBrowseCompletedChallengeDataScreen : DesignConsoleScreen
{
	public DesignConsoleBrowseCompletedChallengeDataScreen( SaveGame saveGame, Level location ) : base( "Completed Challenges - " + location.Name )
	{
		var counts = saveGame.GameData.Challenges.ChallengeCounts;
		AddIntTextField( "Completed Challenges", () => { int count; counts.TryGetValue( location.ID, out count ); return count; }, value => counts[location.ID] = value, 0, int.MaxValue );
	}
}
