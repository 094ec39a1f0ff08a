using System.Collections.Generic;
using Rebar.Saving;
using Rebar.Util;

namespace Rebar.Config
{
	/// <summary>
	/// An item the player can own (counted in the save's inventory). "default" is how many a new
	/// save starts with.
	/// </summary>
	public class InventoryItem : Item
	{
		public readonly int? DefaultCount;

		public InventoryItem(Dictionary<string, object> dict, int sortOrder) : base(dict, sortOrder)
		{
			DefaultCount = dict.ContainsKey("default") ? dict.GetValueType<int>("default", 0) : (int?)null;
		}

		/// <summary>
		/// The store item that sells this item (its first inventory entry is this item) and is not
		/// hidden for the save, or null.
		/// </summary>
		public StoreItem GetStoreItem(ISaveGameBase saveGame = null)
		{
			foreach (var storeItem in ConfigurationFile.Instance.Store)
			{
				if (storeItem.PrimaryInventoryItem == ID && !storeItem.GetHidden(saveGame))
				{
					return storeItem;
				}
			}
			return null;
		}

		/// <summary>
		/// The store item that sells this item, hidden or not, or null.
		/// </summary>
		public StoreItem GetStoreItemIncludingUnavailable(ISaveGameBase saveGame)
		{
			return GetStoreItem(saveGame) ?? FirstStoreItem();
		}

		StoreItem FirstStoreItem()
		{
			foreach (var storeItem in ConfigurationFile.Instance.Store)
			{
				if (storeItem.PrimaryInventoryItem == ID)
				{
					return storeItem;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// The inventory list of a configuration file. Entries that no factory makes (e.g. sled
	/// upgrades) are plain InventoryItems.
	/// </summary>
	public class InventoryItemDatabase : ItemDatabase<InventoryItem>
	{
		public InventoryItemDatabase(List<object> list, ConfigurationFile config) : base(list, config) { }

		/// <summary>
		/// The items that say how many a new save starts with, and that count.
		/// </summary>
		public Dictionary<string, SecureValue> GetDefaultItems()
		{
			var defaults = new Dictionary<string, SecureValue>();
			foreach (var item in this)
			{
				if (item.DefaultCount != null)
				{
					defaults[item.ID] = item.DefaultCount.Value;
				}
			}
			return defaults;
		}

		protected override InventoryItem MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
		{
			return base.MakeItem(index, type, dict, config) ?? new InventoryItem(dict, index);
		}
	}
}
