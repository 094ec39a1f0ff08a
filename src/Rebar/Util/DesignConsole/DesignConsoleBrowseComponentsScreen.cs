/*
 * Draws a two-column list of a game object's components. Behaviours, Renderers and Colliders get a
 * toggle bound to their enabled flag, and any other component gets a plain label. Every row has an
 * edit button that pushes an edit-component screen onto the displayer. Styles are built once on
 * the first draw, while column widths are recomputed from the window width on every draw.
 */
using UnityEngine;


namespace Rebar.Util.DesignConsole
{
	public class DesignConsoleBrowseComponentsScreen : DesignConsoleScreen
	{

		/// <summary>
		/// Checked with Unity's object truth test on each draw, so a destroyed object reads as
		/// false.
		/// </summary>
		GameObject Go;

		/// <summary>
		/// Create a design console screen for editing the components of a game object.
		/// </summary>
		/// <param name="go">The game object to edit the components for.</param>
		public DesignConsoleBrowseComponentsScreen(GameObject go) : base(go.name + " Components")
		{
			this.Go = go;
		}

		GUIStyle columnHeaderStyle;
		GUIStyle nonBehaviourComponentStyle;
		GUIStyle toggleStyle;
		GUIStyle buttonStyle;

		// Kind of ugly but it works.
		float screenWidth;
		float col1Width;
		float col2Width;


		void InitializeStyle()
		{
			// All four styles are created together, so this one null check covers them all, and
			// Scale is read only on that first build.
			if (columnHeaderStyle == null)
			{
				columnHeaderStyle = new GUIStyle(GUI.skin.label);
				columnHeaderStyle.fontSize = (int)(12f*DesignConsoleControl.Scale);
				// With Scale 1.5 the margin is 9 and the header font is 18.
				int margin = (int)(6f * DesignConsoleControl.Scale);


				//Default Style
				nonBehaviourComponentStyle = new GUIStyle(columnHeaderStyle);
				nonBehaviourComponentStyle.fontSize = (int)(14f * DesignConsoleControl.Scale);
				nonBehaviourComponentStyle.margin = new RectOffset(margin, margin, margin, margin);

				toggleStyle = new GUIStyle(GUI.skin.toggle);
				toggleStyle.fontSize = (int)(DesignConsoleControl.Scale*14);
				toggleStyle.margin = new RectOffset(margin, margin, margin, margin);

				buttonStyle = new GUIStyle(GUI.skin.button);
				buttonStyle.fontSize = (int)(14f * DesignConsoleControl.Scale);
				buttonStyle.margin = new RectOffset(margin, margin, margin, margin);
			}
		}


		/// <summary>
		/// Add GUI for the design console screen.
		/// </summary>
		/// <param name="displayer">The DesignConsoleDisplayer of the window showing this screen.</param>
		public override void OnGUI(DesignConsoleDisplayer displayer)
		{
			if (Go)
			{
				InitializeStyle();
				GUILayout.BeginHorizontal();

				// A 400-wide window gives screenWidth 340, col1Width 272 and col2Width 68.
				screenWidth = displayer.WindowRect.width*0.85f;
				col1Width = 4 * screenWidth / 5;
				col2Width = screenWidth / 5;

				GUILayout.Label("Enabled", columnHeaderStyle, GUILayout.Width(col1Width));
				// The header style is shared, so it is set back to left alignment after the Edit
				// label.
				columnHeaderStyle.alignment = TextAnchor.MiddleRight;
				GUILayout.Label("Edit", columnHeaderStyle, GUILayout.Width(col2Width));
				columnHeaderStyle.alignment = TextAnchor.MiddleLeft;
				GUILayout.EndHorizontal();

				Component[] components = Go.GetComponents<Component>();
				foreach (Component c in components)
				{
					GUILayout.BeginHorizontal();

					// Renderer and Collider are not Behaviours but have their own enabled flag, so
					// each needs its own cast.
					Behaviour b = c as Behaviour;
					Renderer r = c as Renderer;
					Collider col = c as Collider;
					if (b != null)
					{
						// The toggle returns the new state each frame, and writing it back applies
						// the change at once.
						b.enabled = GUILayout.Toggle(b.enabled, b.GetType().Name,toggleStyle, GUILayout.Width(col1Width));
					}
					else if (r != null)
					{
						r.enabled = GUILayout.Toggle(r.enabled, r.GetType().Name,toggleStyle, GUILayout.Width(col1Width));
					}
					else if (col != null)
					{
						col.enabled = GUILayout.Toggle(col.enabled, col.GetType().Name,toggleStyle, GUILayout.Width(col1Width));
					}
					else
					{
						GUILayout.Label(c.GetType().Name, nonBehaviourComponentStyle, GUILayout.Width(col1Width));
					}

					if (GUILayout.Button("edit", buttonStyle, GUILayout.Width(col2Width)))
					{
						// Errors from building the edit screen are logged so the remaining rows
						// still draw.
						try
						{
							displayer.PushScreen(new DesignConsoleEditComponentScreen(c));
						}
						catch (System.Exception e)
						{
							Debug.LogException(e);
						}
					}


					GUILayout.EndHorizontal();
				}
			}
			else
			{
				DesignConsoleTextControl.DisplayOnce("The game object you were editing has been destroyed. Your current configuration was lost.", false);
			}
		}
	}
}
