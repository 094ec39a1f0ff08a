using Rebar.Config;
using Rebar.Util;
using Rebar.Util.DesignConsole;

/// <summary>
/// Each catalog expirable: whether it is active in the saved game and when it expires; Start
/// starts it now.
/// </summary>
public class DesignConsoleBrowseExpirablesDataScreen : DesignConsoleScreen
{
	public DesignConsoleBrowseExpirablesDataScreen( SaveGame saveGame ) : base( "Expirable Data" )
	{
		foreach ( ExpirableItem item in Catalog.Instance.Expirables )
		{
			string id = item.ID;
			AddText( () => id + ( saveGame.Expirables.IsActive( id ) ? ": active until " + saveGame.Expirables.GetExpirationDate( id ) : ": inactive" ) );
			AddButton( "Start " + id, () => saveGame.Expirables.Start( id, GameTime.Now ) );
		}
	}
}
