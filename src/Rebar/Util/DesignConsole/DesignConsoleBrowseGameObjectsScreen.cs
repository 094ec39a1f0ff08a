/*
 * Draws one game object's browser each frame: a toggle that sets its active flag only when it
 * changes, a button that pushes its components screen, and one button per current child that
 * pushes this same screen for that child, so the hierarchy can be walked downward.
 */
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
	/// <summary>
	/// One game object: its active flag, a button to its components and a button per child.
	/// </summary>
	public class DesignConsoleBrowseGameObjectsScreen : DesignConsoleScreen
	{
		private readonly GameObject Go;

		public DesignConsoleBrowseGameObjectsScreen( string title, GameObject go ) : base( title )
		{
			Go = go;
		}

		public override void OnGUI( DesignConsoleDisplayer displayer )
		{
			// A destroyed object tests false in Unity, so only a notice is drawn.
			if ( !Go )
			{
				DesignConsoleTextControl.DisplayOnce( "The game object you were browsing has been destroyed.", false );
				return;
			}
			bool active = DesignConsoleToggleControl.DisplayOnce( "Active", Go.activeSelf );
			if ( active != Go.activeSelf )
			{
				Go.SetActive( active );
			}
			if ( DesignConsoleButtonControl.DisplayOnce( "Components" ) )
			{
				displayer.PushScreen( new DesignConsoleBrowseComponentsScreen( Go ) );
			}
			Transform transform = Go.transform;
			for ( int i = 0; i < transform.childCount; i++ )
			{
				GameObject child = transform.GetChild( i ).gameObject;
				if ( DesignConsoleButtonControl.DisplayOnce( child.name ) )
				{
					displayer.PushScreen( new DesignConsoleBrowseGameObjectsScreen( "Browse " + child.name, child ) );
				}
			}
		}
	}
}
