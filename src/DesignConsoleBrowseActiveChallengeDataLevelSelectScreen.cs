/*
 * Offers one screen per level for the save's active challenges of that level. Choosing a level
 * builds an editor screen with a single field keyed by the level's ID and pushes it onto the
 * console displayer.
 */
using Rebar.Util.DesignConsole;

/// <summary>
/// Level picker whose selection opens that level's active challenges in the saved game.
/// </summary>
public class DesignConsoleBrowseActiveChallengeDataLevelSelectScreen : DesignConsoleLevelSelectScreen
{
	public DesignConsoleBrowseActiveChallengeDataLevelSelectScreen( SaveGame saveGame ) :
		base( "Browse Active Challenges - Select Level", ( level, parameters ) =>
		{
			var challenges = saveGame.GameData.Challenges.ActiveChallenges;
			var screen = new DesignConsoleEditorScreen( "Active Challenges - " + level.Name );
			// The getter returns null for a level that has no entry. The setter writes under the
			// level's ID, so saving a value adds an entry where there was none.
			screen.AddField( level.ID, typeof( ActiveChallenge[] ),
				() => { ActiveChallenge[] active; return challenges.TryGetValue( level.ID, out active ) ? active : null; },
				value => challenges[level.ID] = (ActiveChallenge[])value );
			parameters.Displayer.PushScreen( screen );
		} ) {}
}
