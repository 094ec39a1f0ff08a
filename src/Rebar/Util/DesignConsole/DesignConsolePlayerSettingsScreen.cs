/*
 * Adds a "Player Settings" console screen whose one button deletes every stored PlayerPrefs key,
 * persists that, then pops the screen.
 */
using UnityEngine;

namespace Rebar.Util.DesignConsole {
	public class DesignConsolePlayerSettingsScreen : DesignConsoleScreen {

		public DesignConsolePlayerSettingsScreen() : base("Player Settings") {
			AddButton("Clear Settings", ClearSettings, null);
		}

		private void ClearSettings(DesignConsoleButtonControl.ButtonClickParameters parameters) {
			PlayerPrefs.DeleteAll();
			// Saving right away writes the deletion to disk rather than waiting for a normal
			// application exit.
			PlayerPrefs.Save();
			parameters.Displayer.PopScreen();
		}

	}
}
