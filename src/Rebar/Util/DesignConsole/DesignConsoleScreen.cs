using System;
using System.Collections.Generic;

namespace Rebar.Util.DesignConsole
{
	/// <summary>
	/// One page of the design console: a title and a list of controls drawn in order. Subclasses
	/// add their controls in the constructor, or draw more in an OnGUI override.
	/// </summary>
	public class DesignConsoleScreen
	{
		private readonly List<DesignConsoleControl> Controls = new List<DesignConsoleControl>();

		public DesignConsoleScreen( string title )
		{
			Title = title;
		}

		public string Title { get; set; }

		/// <summary>
		/// Called when the screen comes to the top of the console's stack.
		/// </summary>
		public virtual void OnAppear() { }

		/// <summary>
		/// Called when the console opens on this screen.
		/// </summary>
		public virtual void OnShow() { }

		public virtual void OnGUI( DesignConsoleDisplayer displayer )
		{
			foreach ( DesignConsoleControl control in Controls.ToArray() )
			{
				// A control that fails (e.g. over a game object that is not there) shows its error
				// in place, and the rest of the screen still draws.
				try
				{
					control.OnGUI( displayer );
				}
				catch ( Exception e )
				{
					DesignConsoleTextControl.DisplayOnce( "<color=red>" + e.Message + "</color>" );
				}
			}
		}

		public void AddControl( DesignConsoleControl control )
		{
			Controls.Add( control );
		}

		public void AddGroup( Func<bool> condition, params DesignConsoleControl[] controls )
		{
			AddControl( new DesignConsoleGroupControl( condition, controls ) );
		}

		public void AddText( string text, bool wordWrap = true )
		{
			AddControl( new DesignConsoleTextControl( text, wordWrap ) );
		}

		public void AddText( Func<string> text, bool wordWrap = true )
		{
			AddControl( new DesignConsoleTextControl( text, wordWrap ) );
		}

		public void AddButton( string title, DesignConsoleButtonControl.ClickWithParameters click, object context = null )
		{
			AddControl( new DesignConsoleButtonControl( title, click, context ) );
		}

		public void AddButton( Func<string> title, DesignConsoleButtonControl.ClickWithParameters click, object context = null )
		{
			AddControl( new DesignConsoleButtonControl( title, click, context ) );
		}

		public void AddButton( string title, Action click )
		{
			AddControl( new DesignConsoleButtonControl( title, click ) );
		}

		/// <summary>
		/// A button that opens the screen made by create.
		/// </summary>
		public void AddSubscreen( string title, Func<DesignConsoleScreen> create )
		{
			AddButton( title, parameters => parameters.Displayer.PushScreen( create() ) );
		}

		public void AddToggle( string label, bool value, Action<bool> setter )
		{
			AddToggle( label, () => value, b => setter( value = b ) );
		}

		public void AddToggle( string label, Func<bool> getter, Action<bool> setter )
		{
			AddControl( new DesignConsoleToggleControl( label, getter, setter ) );
		}

		public void AddTextField( string label, string value, Action<string> setter )
		{
			AddTextField( label, () => value, s => setter( value = s ) );
		}

		public void AddTextField( string label, Func<string> getter, Action<string> setter )
		{
			AddControl( new DesignConsoleTextFieldControl( label, getter, setter ) );
		}

		/// <summary>
		/// A text field for a whole number; text that is not one is ignored, and numbers are held
		/// within min and max.
		/// </summary>
		public void AddIntTextField( string label, Func<int> getter, Action<int> setter, int min, int max )
		{
			AddTextField( label, () => getter().ToString(), s =>
			{
				int value;
				if ( int.TryParse( s, out value ) )
				{
					setter( Math.Min( Math.Max( value, min ), max ) );
				}
			} );
		}

		public void AddSlider( string label, float min, float max, float value, Action<float> setter )
		{
			AddSlider( label, min, max, () => value, f => setter( value = f ) );
		}

		public void AddSlider( string label, float min, float max, Func<float> getter, Action<float> setter )
		{
			AddControl( new DesignConsoleSliderControl( label, min, max, getter, setter ) );
		}

		/// <summary>
		/// A slider over a float that access hands over by reference, read and written in place.
		/// </summary>
		public void AddSlider( string label, float min, float max, Action<DesignConsoleSliderControl.FloatReferenceCallback> access )
		{
			AddSlider( label, min, max,
				() =>
				{
					float read = 0f;
					access( ( ref float f ) => read = f );
					return read;
				},
				value => access( ( ref float f ) => f = value ) );
		}

		/// <summary>
		/// A slider in whole steps; the setter gets whole numbers.
		/// </summary>
		public void AddIntSlider( string label, int min, int max, int value, Action<float> setter )
		{
			float current = value;
			AddControl( new DesignConsoleSliderControl( label, min, max, () => current, f => setter( current = f ), DesignConsoleSliderControl.IntDisplayer ) );
		}

		public void AddSelectionGrid( string label, int selected, string[] names, Action<int> select, int columns )
		{
			AddControl( new DesignConsoleSelectionGridControl( label, selected, names, select, columns ) );
		}
	}
}
