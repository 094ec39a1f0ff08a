/*
 * Builds StoreItem entries from a configuration list, falling back to a bundle item for the
 * "bundle" type when the base factory returns null, and serves per-tag item arrays sorted by
 * SortOrder that are built on the first request for each tag and reused afterwards.
 */
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Config
{
	/// <summary>
	/// Represents a type of object specified in a config json file
	/// </summary>
	public class StoreItemDatabase : ItemDatabase<StoreItem>
	{
		/// <summary>
		/// Each tag's array is built once, and the same instance is returned on every later call,
		/// so a change made by one caller is seen by all.
		/// </summary>
		private Dictionary<string, StoreItem[]> tagToItemList = new Dictionary<string, StoreItem[]>();
		
		public StoreItemDatabase(List<object> list, ConfigurationFile config) 
			: base(list, config){}

		public StoreItem[] GetItems(string tag)
		{
			var itemList = tagToItemList.Get(tag, null);
			if (itemList == null)
			{
				var items = new List<StoreItem>();
				foreach (var item in this.items.Values)
				{
					if (item.HasTag(tag))
					{
						items.Add(item);
					}
				}

				var sorter = new Sorter();
				// Items are sorted by ascending SortOrder; List.Sort is not stable, so items with
				// equal SortOrder may come back in any order.
				items.Sort(sorter);

				itemList = items.ToArray();
				tagToItemList.Put(tag, itemList);
			}

			return itemList;
		}

		/// <summary>
		/// Gets the item specified by type and dictionary
		/// </summary>
		protected override StoreItem MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
		{
            StoreItem item = base.MakeItem(index, type, dict, config);
            if (item != null)
			{ 
                return item;
			}
            else if (type == "bundle")
            {
                return new StoreItemBundle(config, dict, index);
            }
            return null;
		}

		#region Sorting
		
		private class Sorter : IComparer<StoreItem>
		{
			public int Compare(StoreItem x, StoreItem y)
			{
				return x.SortOrder - y.SortOrder;
			}
		}
		#endregion
	}
}
