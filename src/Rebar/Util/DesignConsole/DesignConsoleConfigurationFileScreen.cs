/*
 * Subclasses supply the Loader. The constructor builds a status line, a reload button and, when
 * the file is loaded at that moment, a browse button per non-null database. A browse click lists
 * the items by ID, and each item opens a screen that reads its public fields and non-indexed
 * properties through reflection on every draw.
 */
using System.Reflection;
using Rebar.Config;

namespace Rebar.Util.DesignConsole
{
	/// <summary>
	/// One configuration file: reloads it, and browses the items of its databases (each item's
	/// public fields and properties as text).
	/// </summary>
	public abstract class DesignConsoleConfigurationFileScreen<T> : DesignConsoleScreen where T : ConfigurationFile
	{
		protected DesignConsoleConfigurationFileScreen( string fileName, string title ) : base( title )
		{
			FileName = fileName;
			// The text is read on every draw, so it shows the current load state.
			AddText( () => FileName + ( Loader.Instance != null ? " loaded" : " not loaded" ) );
			AddButton( "Reload", parameters =>
			{
				Reinitialize();
				// The database buttons hold the old file's databases, so the screen is made again.
				parameters.Displayer.PopScreen();
				// This needs a parameterless constructor on the concrete subclass; without one
				// Activator throws.
				parameters.Displayer.PushScreen( (DesignConsoleScreen)System.Activator.CreateInstance( GetType() ) );
			} );
			if ( Loader.Instance != null )
			{
				AddBrowseDatabaseButtons();
			}
		}

		public string FileName { get; private set; }

		protected abstract ConfigurationFileLoader<T> Loader { get; }

		protected virtual void Reinitialize()
		{
			Loader.InitializeConfigurationFile();
		}

		protected virtual void AddBrowseDatabaseButtons()
		{
			T file = Loader.Instance;
			AddBrowseDatabaseButton( file.Inventory );
			AddBrowseDatabaseButton( file.Store );
			AddBrowseDatabaseButton( file.Expirables );
			AddBrowseDatabaseButton( file.UniversalCodes );
		}

		protected void AddBrowseDatabaseButton<TItem>( ItemDatabase<TItem> database ) where TItem : Item
		{
			if ( database == null )
			{
				return;
			}
			AddButton( "Browse " + database.GetType().Name, parameters =>
			{
				var list = new DesignConsoleScreen( database.GetType().Name );
				foreach ( TItem item in database )
				{
					// A copy is made on each pass so each lambda keeps its own item under C#
					// versions where foreach shares one variable.
					TItem thisItem = item;
					list.AddSubscreen( item.ID, () => ItemScreen( thisItem ) );
				}
				parameters.Displayer.PushScreen( list );
			} );
		}

		private static DesignConsoleScreen ItemScreen( Item item )
		{
			var screen = new DesignConsoleScreen( item.ID );
			foreach ( MemberInfo member in item.GetType().GetMembers( BindingFlags.Public | BindingFlags.Instance ) )
			{
				// Indexers are left out because GetValue with no index arguments cannot read them.
				if ( member is FieldInfo || member is PropertyInfo && ( (PropertyInfo)member ).GetIndexParameters().Length == 0 )
				{
					MemberInfo thisMember = member;
					screen.AddText( () =>
					{
						try
						{
							object value = thisMember is FieldInfo ? ( (FieldInfo)thisMember ).GetValue( item ) : ( (PropertyInfo)thisMember ).GetValue( item, null );
							return thisMember.Name + "=" + StringUtil.SafeToString( value );
						}
						catch ( System.Exception e )
						{
							// A throwing getter is shown in red instead of breaking the screen.
							return thisMember.Name + "=<color=red>" + e.Message + "</color>";
						}
					}, false );
				}
			}
			return screen;
		}
	}
}
