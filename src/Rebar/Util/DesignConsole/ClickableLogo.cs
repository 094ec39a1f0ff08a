using UnityEngine;

namespace Rebar.Util.DesignConsole
{
	/// <summary>
	/// The logo that unlocks the design console. The password the saved one is checked against
	/// is not part of this code, so no saved password passes and the console stays locked.
	/// </summary>
	public class ClickableLogo : MonoBehaviour
	{
		private const string SavedPasswordKey = "DesignConsolePassword";

		public static bool CheckSavedPassword()
		{
			string saved = PlayerPrefs.GetString( SavedPasswordKey, null );
			return saved != null && Matches( saved );
		}

		// No password is known to this build: nothing matches.
		private static bool Matches( string password )
		{
			return false;
		}
	}
}
