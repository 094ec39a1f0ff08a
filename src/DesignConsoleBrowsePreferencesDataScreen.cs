using Rebar.Util.DesignConsole;

/// <summary>
/// The saved game's preferences, field by field.
/// </summary>
public class DesignConsoleBrowsePreferencesDataScreen : DesignConsoleEditorScreen
{
	public DesignConsoleBrowsePreferencesDataScreen( SaveGame saveGame ) : base( "Preferences Data" )
	{
		AddFields( saveGame.PreferencesData );
	}
}
