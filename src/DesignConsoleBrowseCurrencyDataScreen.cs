/*
 * Adds one integer field per CurrencyType value. Each field reads and writes the balance held in
 * the save's inventory, under the ID that Currency.InventoryID gives for that currency.
 */
using Rebar.Saving;
using Rebar.Util.DesignConsole;

/// <summary>
/// The saved game's balance of each currency, editable.
/// </summary>
public class DesignConsoleBrowseCurrencyDataScreen : DesignConsoleScreen
{
	public DesignConsoleBrowseCurrencyDataScreen( SaveGame saveGame ) : base( "Currency Data" )
	{
		foreach ( CurrencyType type in (CurrencyType[])System.Enum.GetValues( typeof( CurrencyType ) ) )
		{
			string id = Currency.InventoryID( type );
			// Edits are limited to 0 through int.MaxValue, and they replace the stored count
			// through ResetToValue instead of adding to it.
			AddIntTextField( type + " Balance", () => saveGame.Inventory[id], value => saveGame.Inventory.ResetToValue( id, value ), 0, int.MaxValue );
		}
	}
}
