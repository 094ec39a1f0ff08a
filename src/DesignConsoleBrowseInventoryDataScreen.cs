using Rebar.Config;
using Rebar.Util.DesignConsole;

/// <summary>
/// How many of each catalog inventory item the saved game holds, editable.
/// </summary>
public class DesignConsoleBrowseInventoryDataScreen : DesignConsoleScreen
{
	public DesignConsoleBrowseInventoryDataScreen( SaveGame saveGame ) : base( "Inventory Data" )
	{
		foreach ( InventoryItem item in Catalog.Instance.Inventory )
		{
			string id = item.ID;
			AddIntTextField( id, () => saveGame.Inventory[id], value => saveGame.Inventory.ResetToValue( id, value ), 0, int.MaxValue );
		}
	}
}
