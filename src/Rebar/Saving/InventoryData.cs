using System;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Saving
{
	/// <summary>
	/// Counts of inventory items a save holds outside its transactions: a flag for items held once,
	/// plus earned and spent counts. InventoryManager reads them together.
	/// </summary>
	[Serializable]
	public class InventoryData : ReflectionSerializable
	{
		/// <summary>
		/// Items every new save starts with, as earned counts.
		/// </summary>
		public static Dictionary<string, SecureValue> DefaultItems = new Dictionary<string, SecureValue>();

		public List<string> Owned = new List<string>();
		public Dictionary<string, SecureValue> Earned = new Dictionary<string, SecureValue>();
		public Dictionary<string, SecureValue> Spent = new Dictionary<string, SecureValue>();

		public InventoryData()
		{
			foreach (KeyValuePair<string, SecureValue> item in DefaultItems)
			{
				Earned[item.Key] = item.Value;
			}
		}

		/// <summary>
		/// The default items a new save starts with count as trivial.
		/// </summary>
		public override bool HasNontrivialData()
		{
			if (Owned.Count > 0 || Spent.Count > 0 || Earned.Count != DefaultItems.Count)
			{
				return true;
			}
			foreach (KeyValuePair<string, SecureValue> item in Earned)
			{
				SecureValue count;
				if (!DefaultItems.TryGetValue(item.Key, out count) || (int)count != (int)item.Value)
				{
					return true;
				}
			}
			return false;
		}

		public bool GetOwned(string id)
		{
			return Owned.Contains(id);
		}

		public void SetOwned(string id, bool owned)
		{
			Owned.Remove(id);
			if (owned)
			{
				Owned.Add(id);
			}
		}

		public int GetEarned(string id)
		{
			return Get(Earned, id);
		}

		public void SetEarned(string id, int count)
		{
			Set(Earned, id, count);
		}

		public int GetSpent(string id)
		{
			return Get(Spent, id);
		}

		public void SetSpent(string id, int count)
		{
			Set(Spent, id, count);
		}

		/// <summary>
		/// Forgets the item: not owned, nothing earned or spent.
		/// </summary>
		public void ResetInventory(string id)
		{
			Owned.Remove(id);
			Earned.Remove(id);
			Spent.Remove(id);
		}

		private static int Get(Dictionary<string, SecureValue> counts, string id)
		{
			SecureValue count;
			return counts.TryGetValue(id, out count) ? (int)count : 0;
		}

		/// <summary>
		/// A zero count is not kept, so an unused item leaves no entry.
		/// </summary>
		private static void Set(Dictionary<string, SecureValue> counts, string id, int count)
		{
			if (count == 0)
			{
				counts.Remove(id);
			}
			else
			{
				counts[id] = count;
			}
		}
	}
}
