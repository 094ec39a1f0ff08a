/*
 * Parses a bundle's award contents from its config dictionary, substituting an empty AwardData
 * when parsing yields null. Those contents then gate unlocking, are attached to a transaction or
 * applied directly on purchase, and answer item-membership queries.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Saving;
using Rebar.Util;

namespace Rebar.Config
{
	/// <summary>
	/// A store item that represents a bundle that can be purchased in the store.
	/// </summary>
    public class StoreItemBundle : StoreItem
    {
		public readonly AwardData Contents;
		public readonly string QuantityDescription;

		public StoreItemBundle(
			ConfigurationFile config,
			Dictionary<string, object> dict,
			int sortOrder) : base (config, dict, sortOrder)
		{
			Dictionary<string, object> inline = dict.Get<Dictionary<string, object>>("contents");
			QuantityDescription = dict.Get<string>("quantityDescription");

			AwardData parsed = AwardDataParser.Instance.ConstructFromDictionary(inline);

			// A null result is logged and replaced, so Contents is never null for the members
			// below.
			if (parsed == null)
			{
				Debug.LogError("Store item bundle " + ID + " has no contents");
				parsed = new AwardData();
			}

			Contents = parsed;
		}

		public override bool GetUnlocked (ISaveGameBase saveGame = null, EvaluatorVariables context = null)
		{
			// With no save game, the contents check is skipped and only the base rule applies.
			return (saveGame == null || Contents.IsValid (saveGame)) && base.GetUnlocked (saveGame, context);
		}

		protected override void AwardGoods (ISaveGameBase game, int quantity, TransactionData transaction)
		{
			// With a transaction, the contents are only attached to it, and quantity is not used
			// on that path.
			if (transaction != null)
			{
				transaction.Contents = Contents;
			}
			else
			{
				for (int i = 0; i < quantity; i++)
				{
					Contents.ApplyAwards (game, ID);
				}
			}
		}

		public bool IncludesItem (InventoryItem inventoryItem)
		{
			return Contents.GetInventory (inventoryItem.ID) != null;
		}

		public bool IncludesExpirable (ExpirableItem expirableItem)
		{
			return Contents.GetExpirable (expirableItem.ID) != null;
		}

		public override string PrimaryInventoryItem
		{
			get
			{
				// Only the first inventory entry is reported, or null when the bundle has none.
				AwardEntryInventory item = Contents.GetInventory ().FirstOrDefault ();
				if (item != null)
					return item.ItemID;
				return null;
			}
		}
    }
}
