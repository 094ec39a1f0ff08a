using UnityEngine;
using UnityEngine.SceneManagement;

namespace Rebar.Util.DesignConsole
{
	/// <summary>
	/// Lists the active scene's root objects as buttons that open a browse screen for each.
	/// </summary>
	public class DesignConsoleBrowseRootGameObjects : DesignConsoleScreen
	{
		/// <summary>
		/// Creates a design console screen to display the active root game objects.
		/// </summary>
		public DesignConsoleBrowseRootGameObjects() : base("Browse Root Objects")
		{
			UpdateRoots();
		}
		GameObject[] roots;

		/// <summary>
		/// Called to update the root game objects when the screen becomes active.
		/// </summary>
		public override void OnAppear()
		{
			UpdateRoots();
		}

		/// <summary>
		/// Called to update the root game objects when the design console is opened.
		/// </summary>	
		public override void OnShow()
		{
			UpdateRoots();
		}

		void UpdateRoots()
		{
			// Refreshed only on creation, appear and show, so objects added in between are not
			// listed until then.
			roots = SceneManager.GetActiveScene().GetRootGameObjects();
		}

		/// <summary>
		/// Draw GUI for the design console screen.
		/// </summary>
		/// <param name="displayer">DesignConsoleDisplayer making this window appear</param>
		public override void OnGUI(DesignConsoleDisplayer displayer)
		{
			foreach (GameObject go in roots)
			{
				// Roots destroyed since the last refresh still sit in the array and are shown
				// greyed out.
				if (go)
				{
					if (DesignConsoleButtonControl.DisplayOnce(go.name))
					{
						displayer.PushScreen(new DesignConsoleBrowseGameObjectsScreen("Browse " + go.name, go));
					}
				}
				else
				{
					DesignConsoleButtonControl.DisplayOnce("<color=grey>Destroyed Game Object</color>");
				}
			}
		}
	}
}
