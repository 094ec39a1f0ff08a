using Rebar.Util.DesignConsole;

/// <summary>
/// The saved game's data for one location, field by field.
/// </summary>
public class DesignConsoleBrowseLocationDataScreen : DesignConsoleEditorScreen
{
	public DesignConsoleBrowseLocationDataScreen( SaveGame saveGame, Level level ) : base( "Location Data - " + level.Name )
	{
		AddFields( saveGame.LocationDatas.GetLocationData( level.ID ) );
	}
}
