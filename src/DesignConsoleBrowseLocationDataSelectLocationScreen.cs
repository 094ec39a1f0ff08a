/*
 * Lets the user pick a level, then opens the location data screen for it.
 */
using Rebar.Util.DesignConsole;

public class DesignConsoleBrowseLocationDataSelectLocationScreen : DesignConsoleLevelSelectScreen {
	public DesignConsoleBrowseLocationDataSelectLocationScreen (SaveGame saveGame) : 
		base("Browse Active Challenges - Select Level", (level, parameters) => {
			// The lambda captures saveGame, so the pushed screen uses the save given to this
			// constructor.
			parameters.Displayer.PushScreen(new DesignConsoleBrowseLocationDataScreen(saveGame, level));
		}) {}
}
