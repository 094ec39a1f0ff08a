using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Config
{
	/// <summary>
	/// The items of one list in a configuration file, by ID. Each entry's "type" picks the class:
	/// the factories added for T are asked in turn, then a subclass's MakeItem. Entries no one
	/// makes are left out.
	/// </summary>
	public class ItemDatabase<T> : IEnumerable<T> where T : Item
	{
		static readonly List<Func<int, string, Dictionary<string, object>, ConfigurationFile, T>> itemFactories =
			new List<Func<int, string, Dictionary<string, object>, ConfigurationFile, T>>();

		public static void AddItemFactory(Func<int, string, Dictionary<string, object>, ConfigurationFile, T> factory)
		{
			itemFactories.Add(factory);
		}

		protected Dictionary<string, T> items = new Dictionary<string, T>();

		public ItemDatabase(List<object> list, ConfigurationFile config)
		{
			if (list == null)
			{
				return;
			}
			for (int index = 0; index < list.Count; index++)
			{
				var dict = list[index] as Dictionary<string, object>;
				if (dict == null)
				{
					Debug.LogError(typeof(T).Name + " entry " + index + " is not a dictionary");
					continue;
				}
				T item = MakeItem(index, dict.Get("type", (string)null), dict, config);
				if (item == null)
				{
					Debug.LogError(typeof(T).Name + " entry " + index + " has an unknown type: " + dict.Get("type", (string)null));
				}
				else if (item.ID == null || items.ContainsKey(item.ID))
				{
					Debug.LogError(typeof(T).Name + " entry " + index + " has a missing or repeated id: " + item.ID);
				}
				else
				{
					items.Add(item.ID, item);
				}
			}
		}

		protected virtual T MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
		{
			foreach (var factory in itemFactories)
			{
				T item = factory(index, type, dict, config);
				if (item != null)
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// The item with this ID, or null.
		/// </summary>
		public T Get(string id)
		{
			T item;
			if (id != null && items.TryGetValue(id, out item))
			{
				return item;
			}
			return null;
		}

		/// <summary>
		/// The item with this ID if it is a U, else null.
		/// </summary>
		public U Get<U>(string id) where U : T
		{
			return Get(id) as U;
		}

		/// <summary>
		/// Every item that is a U, in file order.
		/// </summary>
		public U[] GetItems<U>() where U : T
		{
			return this.OfType<U>().ToArray();
		}

		public T[] GetItems(Type type)
		{
			return this.Where(item => type.IsInstanceOfType(item)).ToArray();
		}

		/// <summary>
		/// Lets go of what the items loaded (their icons).
		/// </summary>
		public virtual void Unload()
		{
			foreach (var item in items.Values)
			{
				item.UnloadIcon();
			}
		}

		public IEnumerator<T> GetEnumerator()
		{
			return items.Values.OrderBy(item => item.SortOrder).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
