using System;
using System.Collections.Generic;

namespace Rebar.Saving
{
	/// <summary>
	/// Base of a game's own save data: the inventory counts, the expirable items running and the
	/// currency totals reported by offer walls.
	/// </summary>
	[Serializable]
	public class GameDataBase : ReflectionSerializable
	{
		public InventoryData Inventory = new InventoryData();

		/// <summary>
		/// Expiration date of each expirable item started, by item ID.
		/// </summary>
		public Dictionary<string, DateTime> Expirables = new Dictionary<string, DateTime>();

		/// <summary>
		/// The last total each currency's offer wall reported, by currency name.
		/// </summary>
		public Dictionary<string, int> CurrencyFromOffers = new Dictionary<string, int>();
	}
}
