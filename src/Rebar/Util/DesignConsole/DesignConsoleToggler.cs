using System;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
	/// <summary>
	/// Switches the design console on for the session. While enabled, a listener (of
	/// ConsoleDisplayListenerClass) lives on a "DesignConsole" object across scenes and opens the
	/// console window on a four-finger touch, when the game says it may show now.
	/// </summary>
	public static class DesignConsoleToggler
	{
		/// <summary>
		/// Watches for the gesture that opens the console. Games subclass it to refuse at times
		/// (ShouldDisplayConsoleNow).
		/// </summary>
		public class ConsoleDisplayListener : MonoBehaviour
		{
			protected virtual bool ShouldDisplayConsoleNow
			{
				get { return true; }
			}

			void Update()
			{
				if ( Input.touchCount >= 4 && Array.Exists( Input.touches, t => t.phase == TouchPhase.Began ) && ShouldDisplayConsoleNow )
				{
					ShowConsole();
				}
			}
		}

		public static Type ConsoleDisplayListenerClass = typeof( ConsoleDisplayListener );

		private static GameObject ConsoleObject;

		public static bool DesignConsoleEnabled
		{
			get { return ConsoleObject != null; }
			set
			{
				if ( value == DesignConsoleEnabled )
				{
					return;
				}
				if ( value )
				{
					ConsoleObject = new GameObject( "DesignConsole" );
					UnityEngine.Object.DontDestroyOnLoad( ConsoleObject );
					ConsoleObject.AddComponent( ConsoleDisplayListenerClass );
				}
				else
				{
					UnityEngine.Object.Destroy( ConsoleObject );
					ConsoleObject = null;
				}
			}
		}

		/// <summary>
		/// Opens the console window; does nothing while the console is not enabled.
		/// </summary>
		public static void ShowConsole()
		{
			if ( !DesignConsoleEnabled )
			{
				return;
			}
			DesignConsoleDisplayer displayer = ConsoleObject.GetComponent<DesignConsoleDisplayer>() ?? ConsoleObject.AddComponent<DesignConsoleDisplayer>();
			displayer.ShowConsole();
		}
	}
}
