using System;
using System.Reflection;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
	/// <summary>
	/// A screen of fields, each read and written through a getter and setter: toggles for bools,
	/// text fields for strings and numbers, a selection grid for enums, and buttons that open an
	/// editor for arrays (DesignConsoleArrayEditorScreen) and for other objects' public fields.
	/// </summary>
	public class DesignConsoleEditorScreen : DesignConsoleScreen
	{
		public DesignConsoleEditorScreen( string title ) : base( title ) { }

		public void AddField( string name, Type type, Func<object> getter, Action<object> setter )
		{
			if ( type == typeof( bool ) )
			{
				AddToggle( name, () => (bool)getter(), b => setter( b ) );
			}
			else if ( type.IsEnum )
			{
				var values = Enum.GetValues( type );
				AddControl( new DesignConsoleSelectionGridControl( name, Array.IndexOf( values, getter() ), Enum.GetNames( type ), i => setter( values.GetValue( i ) ), 3 ) );
			}
			else if ( type == typeof( string ) || type.IsPrimitive || type == typeof( decimal ) )
			{
				AddTextField( name, () => StringUtil.SafeToString( getter() ), s =>
				{
					try
					{
						setter( type == typeof( string ) ? s : Convert.ChangeType( s, type ) );
					}
					catch ( Exception e )
					{
						Debug.LogException( e );
					}
				} );
			}
			else if ( type.IsArray )
			{
				AddButton( () => name + " [" + LengthOf( getter() ) + "]", parameters =>
				{
					Array array = (Array)getter() ?? Array.CreateInstance( type.GetElementType(), 0 );
					parameters.Displayer.PushScreen( new DesignConsoleArrayEditorScreen( name, array, type.GetElementType(), setter ) );
				} );
			}
			else
			{
				AddButton( () => name + "=" + StringUtil.SafeToString( getter() ), parameters =>
				{
					object value = getter();
					if ( value == null )
					{
						return;
					}
					var screen = new DesignConsoleEditorScreen( name );
					screen.AddFields( value );
					// Collections (lists, dictionaries) show their entries.
					if ( value is System.Collections.IEnumerable )
					{
						foreach ( object element in (System.Collections.IEnumerable)value )
						{
							screen.AddText( StringUtil.SafeToString( element ), false );
						}
					}
					// A struct is edited as a boxed copy, so it is written back whole when left.
					if ( type.IsValueType )
					{
						screen.AddButton( "Apply", p => setter( value ) );
					}
					parameters.Displayer.PushScreen( screen );
				} );
			}
		}

		/// <summary>
		/// A field for each public instance field of target.
		/// </summary>
		public void AddFields( object target )
		{
			foreach ( FieldInfo field in target.GetType().GetFields( BindingFlags.Public | BindingFlags.Instance ) )
			{
				FieldInfo thisField = field;
				AddField( field.Name, field.FieldType, () => thisField.GetValue( target ), v => thisField.SetValue( target, v ) );
			}
		}

		private static int LengthOf( object array )
		{
			return array != null ? ( (Array)array ).Length : 0;
		}

		/// <summary>
		/// A fresh value of the type for a new array entry: zero for value types, "" for strings,
		/// an empty array, a new object where the type has a parameterless constructor, else null.
		/// </summary>
		public static object CreateEmptyInstance( Type type )
		{
			if ( type == typeof( string ) )
			{
				return "";
			}
			if ( type.IsArray )
			{
				return Array.CreateInstance( type.GetElementType(), 0 );
			}
			if ( type.IsValueType || type.GetConstructor( Type.EmptyTypes ) != null && !typeof( UnityEngine.Object ).IsAssignableFrom( type ) )
			{
				return Activator.CreateInstance( type );
			}
			return null;
		}
	}
}
