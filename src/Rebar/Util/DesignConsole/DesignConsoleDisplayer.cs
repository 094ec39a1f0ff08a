using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
	/// <summary>
	/// The design console window: an IMGUI window over the game showing the screen on top of a
	/// stack. It opens on the game's main screen (SetMainScreenType); Back pops, Close hides.
	/// </summary>
	public class DesignConsoleDisplayer : MonoBehaviour
	{
		private static Type MainScreenType = typeof( DesignConsoleScreen );

		private readonly Stack<DesignConsoleScreen> Screens = new Stack<DesignConsoleScreen>();
		private Vector2 ScrollPosition;

		public Rect WindowRect;

		/// <summary>
		/// The type of the screen the console opens on; it is made through its parameterless
		/// constructor when the console is first shown.
		/// </summary>
		public static void SetMainScreenType<T>() where T : DesignConsoleScreen, new()
		{
			MainScreenType = typeof( T );
		}

		public DesignConsoleScreen CurrentScreen
		{
			get { return Screens.Count > 0 ? Screens.Peek() : null; }
		}

		/// <summary>
		/// Opens the console, on the main screen the first time, else where it was left.
		/// </summary>
		public void ShowConsole()
		{
			enabled = true;
			if ( Screens.Count == 0 )
			{
				PushScreen( MainScreenType == typeof( DesignConsoleScreen )
					? new DesignConsoleScreen( "Design Console" )
					: (DesignConsoleScreen)Activator.CreateInstance( MainScreenType ) );
			}
			CurrentScreen.OnShow();
		}

		public void CloseConsole()
		{
			enabled = false;
		}

		public void PushScreen( DesignConsoleScreen screen )
		{
			Screens.Push( screen );
			ScrollPosition = Vector2.zero;
			screen.OnAppear();
		}

		/// <summary>
		/// Back to the screen below; popping the main screen closes the console.
		/// </summary>
		public void PopScreen()
		{
			Screens.Pop();
			if ( Screens.Count == 0 )
			{
				CloseConsole();
				return;
			}
			CurrentScreen.OnAppear();
		}

		void OnGUI()
		{
			if ( CurrentScreen == null )
			{
				return;
			}
			float margin = 10f * DesignConsoleControl.Scale;
			WindowRect = new Rect( margin, margin, Screen.width - 2f * margin, Screen.height - 2f * margin );
			WindowRect = GUI.Window( 0x0DC0, WindowRect, DrawWindow, CurrentScreen.Title );
		}

		void DrawWindow( int id )
		{
			DesignConsoleScreen screen = CurrentScreen;
			GUILayout.BeginHorizontal();
			if ( Screens.Count > 1 && DesignConsoleButtonControl.DisplayOnce( "Back" ) )
			{
				PopScreen();
			}
			if ( DesignConsoleButtonControl.DisplayOnce( "Close" ) )
			{
				CloseConsole();
			}
			GUILayout.EndHorizontal();

			ScrollPosition = GUILayout.BeginScrollView( ScrollPosition );
			screen.OnGUI( this );
			GUILayout.EndScrollView();
		}
	}
}
