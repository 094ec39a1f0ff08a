using Rebar.Util.DesignConsole;

/// <summary>
/// The screen the design console opens on: a button for each of the game's console screens.
/// Screens over the saved game open on the current one.
/// </summary>
public class DesignConsoleObleViaMainScreen : DesignConsoleScreen
{
	public DesignConsoleObleViaMainScreen() : base( "Design Console" )
	{
		AddSubscreen( "Gameplay", () => new DesignConsoleGameplayScreen() );
		AddSubscreen( "Sled", () => new DesignConsoleSledScreen() );
		AddSubscreen( "Sounds", () => new DesignConsoleSoundsScreen() );
		AddSubscreen( "Time", () => new DesignConsoleTimeScreen() );
		AddSubscreen( "Performance", () => new DesignConsolePerformanceScreen() );
		AddSubscreen( "Catalog", () => new DesignConsoleCatalogScreen() );
		AddSubscreen( "User Data", () => new DesignConsoleBrowseUserDataScreen( CurrentSaveGame ) );
		AddSubscreen( "Levels", () => new DesignConsoleLevelScreen( CurrentSaveGame ) );
		AddSubscreen( "Data Recovery", () => new DesignConsoleObleViaDataRecoveryScreen() );
		AddSubscreen( "Game Objects", () => new DesignConsoleBrowseRootGameObjects() );
		AddSubscreen( "Player Settings", () => new DesignConsolePlayerSettingsScreen() );
		AddSubscreen( "Vibration", () => new DesignConsoleVibrationScreen() );
	}

	private static SaveGame CurrentSaveGame
	{
		get { return ObleViaSaveManager.Instance.CurrentSaveGame; }
	}
}
