using System;
using System.Collections.Generic;
using Rebar.Saving;

namespace Rebar.Util.DesignConsole
{
	/// <summary>
	/// A menu over one saved game. Each subscreen is registered under a path of button titles
	/// (AddSubscreen); AddSubscreenButtons then adds a button per first title, and titles shared
	/// by several paths open a menu of the next titles. The last title opens the subscreen, made
	/// through its constructor that takes the saved game.
	/// </summary>
	public class DesignConsoleBrowseSaveGameDataScreen : DesignConsoleScreen
	{
		private class Entry
		{
			public string Title;
			public Type ScreenType;
			public readonly List<Entry> Children = new List<Entry>();
		}

		private readonly Entry Root = new Entry();

		public DesignConsoleBrowseSaveGameDataScreen( ISaveGameBase saveGame, string title ) : base( title )
		{
			SaveGame = saveGame;
		}

		public ISaveGameBase SaveGame { get; private set; }

		public void AddSubscreen( Type screenType, params string[] path )
		{
			Entry entry = Root;
			foreach ( string title in path )
			{
				Entry child = entry.Children.Find( e => e.Title == title );
				if ( child == null )
				{
					child = new Entry { Title = title };
					entry.Children.Add( child );
				}
				entry = child;
			}
			entry.ScreenType = screenType;
		}

		public void AddSubscreenButtons()
		{
			AddButtons( this, Root );
		}

		private void AddButtons( DesignConsoleScreen screen, Entry entry )
		{
			foreach ( Entry child in entry.Children )
			{
				Entry thisChild = child;
				screen.AddSubscreen( child.Title, () => Open( thisChild ) );
			}
		}

		private DesignConsoleScreen Open( Entry entry )
		{
			if ( entry.ScreenType != null )
			{
				return (DesignConsoleScreen)Activator.CreateInstance( entry.ScreenType, SaveGame );
			}
			var menu = new DesignConsoleScreen( entry.Title );
			AddButtons( menu, entry );
			return menu;
		}
	}
}
