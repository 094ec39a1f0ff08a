using System;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
	/// <summary>
	/// One control of a design console screen, drawn with IMGUI (GUILayout) each frame the screen
	/// shows. Each control class also has a static DisplayOnce form that draws it once, for screens
	/// that lay themselves out in OnGUI.
	/// </summary>
	public abstract class DesignConsoleControl
	{
		/// <summary>
		/// Size factor for fonts and margins, so the console stays readable on dense screens.
		/// </summary>
		public static float Scale = 1f;

		public abstract void OnGUI( DesignConsoleDisplayer displayer );

		internal static GUIStyle ScaledStyle( GUIStyle style )
		{
			GUIStyle scaled = new GUIStyle( style );
			scaled.fontSize = (int)( 14f * Scale );
			return scaled;
		}
	}

	/// <summary>
	/// Shows its controls only while the condition holds.
	/// </summary>
	public class DesignConsoleGroupControl : DesignConsoleControl
	{
		private readonly Func<bool> Condition;
		private readonly DesignConsoleControl[] Controls;

		public DesignConsoleGroupControl( Func<bool> condition, params DesignConsoleControl[] controls )
		{
			Condition = condition;
			Controls = controls;
		}

		public override void OnGUI( DesignConsoleDisplayer displayer )
		{
			if ( Condition == null || Condition() )
			{
				foreach ( DesignConsoleControl control in Controls )
				{
					control.OnGUI( displayer );
				}
			}
		}
	}

	public class DesignConsoleButtonControl : DesignConsoleControl
	{
		public class ButtonClickParameters
		{
			public DesignConsoleDisplayer Displayer;
			public DesignConsoleButtonControl Button;
			public object Context;
		}

		public delegate void ClickWithParameters( ButtonClickParameters parameters );

		private Func<string> TitleGetter;
		private readonly ClickWithParameters Click;
		private readonly object Context;

		public DesignConsoleButtonControl( string title, ClickWithParameters click, object context = null )
			: this( (Func<string>)null, click, context )
		{
			Title = title;
		}

		public DesignConsoleButtonControl( Func<string> title, ClickWithParameters click, object context = null )
		{
			TitleGetter = title;
			Click = click;
			Context = context;
		}

		public DesignConsoleButtonControl( string title, Action click )
			: this( title, parameters => click() )
		{
		}

		public string Title
		{
			get { return TitleGetter(); }
			set { TitleGetter = () => value; }
		}

		public override void OnGUI( DesignConsoleDisplayer displayer )
		{
			if ( DisplayOnce( Title ) && Click != null )
			{
				Click( new ButtonClickParameters { Displayer = displayer, Button = this, Context = Context } );
			}
		}

		/// <summary>
		/// Draws a button; true when it was clicked.
		/// </summary>
		public static bool DisplayOnce( string title )
		{
			return GUILayout.Button( title, ScaledStyle( GUI.skin.button ) );
		}
	}

	public class DesignConsoleTextControl : DesignConsoleControl
	{
		private readonly Func<string> Text;
		private readonly bool WordWrap;

		public DesignConsoleTextControl( string text, bool wordWrap = true ) : this( () => text, wordWrap ) { }

		public DesignConsoleTextControl( Func<string> text, bool wordWrap = true )
		{
			Text = text;
			WordWrap = wordWrap;
		}

		public override void OnGUI( DesignConsoleDisplayer displayer )
		{
			DisplayOnce( Text(), WordWrap );
		}

		/// <summary>
		/// Draws a label (rich text allowed); long text wraps unless wordWrap is false.
		/// </summary>
		public static void DisplayOnce( string text, bool wordWrap = true )
		{
			GUIStyle style = ScaledStyle( GUI.skin.label );
			if ( wordWrap )
			{
				GUILayout.Label( text, style );
			}
			else
			{
				GUILayout.Label( text, style, GUILayout.ExpandWidth( false ) );
			}
		}
	}

	public class DesignConsoleToggleControl : DesignConsoleControl
	{
		private readonly string Label;
		private readonly Func<bool> Getter;
		private readonly Action<bool> Setter;

		public DesignConsoleToggleControl( string label, Func<bool> getter, Action<bool> setter )
		{
			Label = label;
			Getter = getter;
			Setter = setter;
		}

		public override void OnGUI( DesignConsoleDisplayer displayer )
		{
			bool value = Getter();
			if ( DisplayOnce( Label, value ) != value )
			{
				Setter( !value );
			}
		}

		public static bool DisplayOnce( string label, bool value )
		{
			return GUILayout.Toggle( value, label, ScaledStyle( GUI.skin.toggle ) );
		}
	}

	public class DesignConsoleTextFieldControl : DesignConsoleControl
	{
		private readonly string Label;
		private readonly Func<string> Getter;
		private readonly Action<string> Setter;

		public DesignConsoleTextFieldControl( string label, Func<string> getter, Action<string> setter )
		{
			Label = label;
			Getter = getter;
			Setter = setter;
		}

		public override void OnGUI( DesignConsoleDisplayer displayer )
		{
			string value = Getter();
			string entered = DisplayOnce( Label, value );
			if ( entered != value )
			{
				Setter( entered );
			}
		}

		/// <summary>
		/// Draws the label and a text field after it; answers the text now in the field.
		/// </summary>
		public static string DisplayOnce( string label, string value )
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label( label, ScaledStyle( GUI.skin.label ) );
			string entered = GUILayout.TextField( value ?? "", ScaledStyle( GUI.skin.textField ) );
			GUILayout.EndHorizontal();
			return entered;
		}
	}

	public class DesignConsoleSliderControl : DesignConsoleControl
	{
		public delegate void FloatReferenceCallback( ref float value );

		/// <summary>
		/// Shows a slider value as a whole number.
		/// </summary>
		public static readonly Func<float, string> IntDisplayer = f => ( (int)Mathf.Round( f ) ).ToString();

		private readonly string Label;
		private readonly float Min;
		private readonly float Max;
		private readonly Func<float> Getter;
		private readonly Action<float> Setter;
		private readonly Func<float, string> Displayer;

		public DesignConsoleSliderControl( string label, float min, float max, Func<float> getter, Action<float> setter, Func<float, string> displayer = null )
		{
			Label = label;
			Min = min;
			Max = max;
			Getter = getter;
			Setter = setter;
			Displayer = displayer;
		}

		public override void OnGUI( DesignConsoleDisplayer displayer )
		{
			float value = Getter();
			float slid = DisplayOnce( Label, Min, Max, value, Displayer );
			if ( Displayer == IntDisplayer )
			{
				slid = Mathf.Round( slid );
			}
			if ( slid != value )
			{
				Setter( slid );
			}
		}

		/// <summary>
		/// Draws the label, a slider from min to max and the value (as displayer writes it); answers
		/// the value now slid to.
		/// </summary>
		public static float DisplayOnce( string label, float min, float max, float value, Func<float, string> displayer = null )
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label( label, ScaledStyle( GUI.skin.label ) );
			float slid = GUILayout.HorizontalSlider( value, min, max );
			GUILayout.Label( displayer != null ? displayer( slid ) : slid.ToString( "0.###" ), ScaledStyle( GUI.skin.label ) );
			GUILayout.EndHorizontal();
			return slid;
		}
	}

	public class DesignConsoleSelectionGridControl : DesignConsoleControl
	{
		private readonly string Label;
		private int Selected;
		private readonly string[] Names;
		private readonly Action<int> Select;
		private readonly int Columns;

		public DesignConsoleSelectionGridControl( string label, int selected, string[] names, Action<int> select, int columns )
		{
			Label = label;
			Selected = selected;
			Names = names;
			Select = select;
			Columns = columns;
		}

		public override void OnGUI( DesignConsoleDisplayer displayer )
		{
			int selected = DisplayOnce( Label, Selected, Names, Columns );
			if ( selected != Selected )
			{
				Selected = selected;
				Select( selected );
			}
		}

		/// <summary>
		/// Draws the label (if any) and a grid of names, columns to a row (all in one row when
		/// columns is not positive); answers the index now selected.
		/// </summary>
		public static int DisplayOnce( string label, int selected, string[] names, int columns = -1 )
		{
			if ( label != null )
			{
				GUILayout.Label( label, ScaledStyle( GUI.skin.label ) );
			}
			return GUILayout.SelectionGrid( selected, names, columns > 0 ? columns : names.Length );
		}
	}
}
