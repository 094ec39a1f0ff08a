using UnityEngine;

namespace Rebar.Util.DesignConsole
{
	/// <summary>
	/// This is a developer control for whether vibration should be turned on 
	/// for the player.  It should be ever present along with other 
	/// DesignDesignConsoleTimeScreen developer tools built into the final game.
	/// </summary>
	public class DesignConsoleVibrationScreen : DesignConsoleScreen
	{

		private DesignConsoleButtonControl VibrationSettingsButton;

		public DesignConsoleVibrationScreen() : base("Vibration Settings (Android only)")
		{	
            //Haptics is set and gotten in a way that will work on all platforms by setting true/not true to an integer
            string VibrationButtonText = PlayerPrefs.GetInt("Haptics") != 1 ? "Turn vibration on" : "Turn vibration off";
            // Any stored value other than 1 counts as off, including a missing key, which GetInt
            // returns as 0.
            VibrationSettingsButton = new DesignConsoleButtonControl(VibrationButtonText, ToggleVibration);
            AddControl(VibrationSettingsButton);
		}

		//This is used to toggle vibration on and off
		private void ToggleVibration(DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
            if (PlayerPrefs.GetInt("Haptics") == 1)
            {
                PlayerPrefs.SetInt("Haptics", 0);
            }
			else
			{
                PlayerPrefs.SetInt("Haptics", 1);
			}
			
            //Once the setting is changed, this bool is used to change the title of the button.
            bool isSet = PlayerPrefs.GetInt("Haptics") == 1;
			VibrationSettingsButton.Title = !isSet ? "Turn vibration on" : "Turn vibration off";
            // Haptics switch at once, without waiting for anything else to reload the preference.
            TouchSense.instance.hapticsEnabled = isSet;
		}
	}
}
