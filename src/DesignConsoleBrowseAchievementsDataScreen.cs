using Rebar.Util.DesignConsole;

/// <summary>
/// The saved game's achievement data, field by field.
/// </summary>
public class DesignConsoleBrowseAchievementsDataScreen : DesignConsoleEditorScreen
{
	public DesignConsoleBrowseAchievementsDataScreen( SaveGame saveGame ) : base( "Achievements Data" )
	{
		AddFields( saveGame.GameData.Achievements );
	}
}
