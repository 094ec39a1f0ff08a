using System;
using System.Collections;
using System.Collections.Generic;

namespace Rebar.Saving
{
	/// <summary>
	/// One changed value between two saves, named by its dotted path, e.g.
	/// "Game.Stats.CoinsCollected".
	/// </summary>
	public class Difference
	{
		/// <summary>
		/// Compares one pair of entries of a collection and adds what differs.
		/// </summary>
		public delegate void EntryComparer(List<Difference> differences, string prefix, string name, object originalValue, object newValue);

		public Difference(string path, object originalValue, object newValue)
		{
			Path = path;
			OriginalValue = originalValue;
			NewValue = newValue;
		}

		public string Path { get; private set; }
		public object OriginalValue { get; private set; }
		public object NewValue { get; private set; }

		public override string ToString()
		{
			return Path + ": " + Describe(OriginalValue) + " -> " + Describe(NewValue);
		}

		private static string Describe(object value)
		{
			return value == null ? "null" : value.ToString();
		}

		/// <summary>
		/// Either part may be empty, e.g. ("Game", "Stats") gives "Game.Stats" and ("", "Stats")
		/// gives "Stats".
		/// </summary>
		public static string AppendPath(string prefix, string name)
		{
			if (string.IsNullOrEmpty(prefix))
			{
				return name;
			}
			if (string.IsNullOrEmpty(name))
			{
				return prefix;
			}
			return prefix + "." + name;
		}

		/// <summary>
		/// Adds a Difference when the values are not equal by Equals.
		/// </summary>
		public static void AddNewIfDifferent(List<Difference> differences, string prefix, string name, object originalValue, object newValue)
		{
			if (!object.Equals(originalValue, newValue))
			{
				differences.Add(new Difference(AppendPath(prefix, name), originalValue, newValue));
			}
		}

		/// <summary>
		/// Compares entries at the same position, named by nameEntry or else by "[index]". An entry
		/// present on one side only is compared with null.
		/// </summary>
		public static void CollectEnumerableDifferences(List<Difference> differences, string path, IEnumerable original, IEnumerable updated, Func<object, string> nameEntry, EntryComparer compare)
		{
			List<object> originalEntries = ToList(original);
			List<object> updatedEntries = ToList(updated);
			int count = Math.Max(originalEntries.Count, updatedEntries.Count);
			for (int i = 0; i < count; i++)
			{
				object originalEntry = i < originalEntries.Count ? originalEntries[i] : null;
				object updatedEntry = i < updatedEntries.Count ? updatedEntries[i] : null;
				object named = updatedEntry ?? originalEntry;
				string name = nameEntry != null && named != null ? nameEntry(named) : "[" + i + "]";
				compare(differences, path, name, originalEntry, updatedEntry);
			}
		}

		/// <summary>
		/// Compares the values under each key of either dictionary, named by nameKey or else by the
		/// key itself. A key present on one side only is compared with null; keys are visited in
		/// the original's order, then the new keys in the updated one's.
		/// </summary>
		public static void CollectDictionaryDifferences(List<Difference> differences, string path, IDictionary original, IDictionary updated, Func<object, string> nameKey, Func<object, object, bool> keysEqual, EntryComparer compare)
		{
			List<object> keys = new List<object>();
			if (original != null)
			{
				keys.AddRange(ToList(original.Keys));
			}
			if (updated != null)
			{
				foreach (object key in updated.Keys)
				{
					if (!keys.Exists(k => keysEqual != null ? keysEqual(k, key) : object.Equals(k, key)))
					{
						keys.Add(key);
					}
				}
			}
			foreach (object key in keys)
			{
				object originalValue = original != null && original.Contains(key) ? original[key] : null;
				object updatedValue = updated != null && updated.Contains(key) ? updated[key] : null;
				string name = nameKey != null ? nameKey(key) : "[" + key + "]";
				compare(differences, path, name, originalValue, updatedValue);
			}
		}

		private static List<object> ToList(IEnumerable entries)
		{
			List<object> list = new List<object>();
			if (entries != null)
			{
				foreach (object entry in entries)
				{
					list.Add(entry);
				}
			}
			return list;
		}
	}

	/// <summary>
	/// Carried through a CollectDifferences walk; SaveGame is the save whose data is being compared.
	/// </summary>
	public class CollectDifferencesContext
	{
		public ISaveGameBase SaveGame { get; set; }
	}
}
