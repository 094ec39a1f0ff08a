using System;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Config
{
	/// <summary>
	/// One entry of a configuration file's item list. Keys: "id", "name", "description", "icon"
	/// (a prefab holding ItemResources) and "numericID" (defaults to the entry's position).
	/// </summary>
	public class Item
	{
		public readonly string ID;
		public readonly string Name;
		public readonly string Description;
		public readonly string IconResource;
		public readonly int SortOrder;
		public readonly int NumericID;

		Sprite icon;

		public Item(Dictionary<string, object> dict, int sortOrder)
		{
			ID = dict.Get("id", (string)null);
			Name = dict.Get("name", ID);
			Description = dict.Get("description", (string)null);
			IconResource = dict.Get("icon", (string)null);
			SortOrder = sortOrder;
			NumericID = dict.GetValueType<int>("numericID", sortOrder);
		}

		/// <summary>
		/// Calls back with the item's icon, or null when it has none. The icon is kept until
		/// UnloadIcon.
		/// </summary>
		public void LoadIcon(Action<Sprite> callback)
		{
			if (icon != null || String.IsNullOrEmpty(IconResource))
			{
				callback(icon);
				return;
			}
			PrefabLoader.Load(IconResource, loaded =>
			{
				ItemResources resources = loaded != null ? loaded.GetComponent<ItemResources>() : null;
				icon = resources != null ? resources.Icon : null;
				callback(icon);
			});
		}

		public void UnloadIcon()
		{
			icon = null;
		}
	}
}
