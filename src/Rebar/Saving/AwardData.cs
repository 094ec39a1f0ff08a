using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rebar.Config;
using Rebar.Util;

namespace Rebar.Saving
{
	/// <summary>
	/// What a purchase, promo code, challenge or quest gives: currency, inventory items, expirable
	/// items and trust funds.
	/// </summary>
	[Serializable]
	public class AwardData : ReflectionSerializable, IEnumerable<AwardEntry>
	{
		private List<AwardEntry> entries = new List<AwardEntry>();

		public void Add(AwardEntry entry)
		{
			entries.Add(entry);
		}

		public IEnumerator<AwardEntry> GetEnumerator()
		{
			return entries.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return entries.GetEnumerator();
		}

		/// <summary>
		/// False when an entry names an item the current catalog does not have.
		/// </summary>
		public bool IsValid(ISaveGameBase game)
		{
			return entries.All(e => e.IsValid(game));
		}

		/// <summary>
		/// Gives every entry to the game, with source as the reason reported for currency.
		/// </summary>
		public void ApplyAwards(ISaveGameBase game, string source)
		{
			foreach (AwardEntry entry in entries)
			{
				entry.Apply(game, source);
			}
		}

		public AwardEntryCurrency GetCurrency(CurrencyType type)
		{
			return entries.OfType<AwardEntryCurrency>().FirstOrDefault(e => e.Type == type);
		}

		public AwardEntryTrustFund GetTrustFund(CurrencyType type)
		{
			return entries.OfType<AwardEntryTrustFund>().FirstOrDefault(e => e.Type == type);
		}

		public IEnumerable<AwardEntryInventory> GetInventory()
		{
			return entries.OfType<AwardEntryInventory>();
		}

		public AwardEntryInventory GetInventory(string itemID)
		{
			return entries.OfType<AwardEntryInventory>().FirstOrDefault(e => e.ItemID == itemID);
		}

		public AwardEntryExpirable GetExpirable(string expirableID)
		{
			return entries.OfType<AwardEntryExpirable>().FirstOrDefault(e => e.ExpirableID == expirableID);
		}

		/// <summary>
		/// The entries for a player to read, e.g. "¢500, 2 Snow Globes and Lynx 2000".
		/// </summary>
		public string GetDisplayString(bool withSymbol)
		{
			List<string> parts = entries.Select(e => e.GetDisplayString(withSymbol)).ToList();
			if (parts.Count == 0)
			{
				return "nothing";
			}
			if (parts.Count == 1)
			{
				return parts[0];
			}
			return string.Join(", ", parts.Take(parts.Count - 1).ToArray()) + " and " + parts[parts.Count - 1];
		}

		/// <summary>
		/// A copy whose entries can change (a trust fund's withdrawals) without changing this one.
		/// </summary>
		public AwardData Copy()
		{
			AwardData copy = new AwardData();
			foreach (AwardEntry entry in entries)
			{
				copy.Add(entry.Copy());
			}
			return copy;
		}
	}

	[Serializable]
	public abstract class AwardEntry : ReflectionSerializable
	{
		public abstract void Apply(ISaveGameBase game, string source);

		public abstract string GetDisplayString(bool withSymbol);

		public virtual bool IsValid(ISaveGameBase game)
		{
			return true;
		}

		public AwardEntry Copy()
		{
			return (AwardEntry)MemberwiseClone();
		}

		protected static string ItemName(string id)
		{
			InventoryItem item = ConfigurationFile.Instance != null ? ConfigurationFile.Instance.Inventory.Get(id) : null;
			return item != null ? item.Name : id;
		}
	}

	[Serializable]
	public class AwardEntryCurrency : AwardEntry
	{
		public CurrencyType Type;
		public double Amount;

		public AwardEntryCurrency(CurrencyType type, double amount)
		{
			Type = type;
			Amount = amount;
		}

		private AwardEntryCurrency()
		{
		}

		public override void Apply(ISaveGameBase game, string source)
		{
			game.Currency.GetCurrency(Type).AwardInGame((int)Amount, source);
		}

		public override string GetDisplayString(bool withSymbol)
		{
			return Type.ToString((int)Amount, withSymbol);
		}
	}

	[Serializable]
	public class AwardEntryInventory : AwardEntry
	{
		public string ItemID;
		public int Count;

		public AwardEntryInventory(string itemID, int count)
		{
			ItemID = itemID;
			Count = count;
		}

		private AwardEntryInventory()
		{
		}

		public override void Apply(ISaveGameBase game, string source)
		{
			game.Inventory.AwardInGame(ItemID, Count);
		}

		public override bool IsValid(ISaveGameBase game)
		{
			return ConfigurationFile.Instance == null || ConfigurationFile.Instance.Inventory.Get(ItemID) != null;
		}

		public override string GetDisplayString(bool withSymbol)
		{
			return Count == 1 ? ItemName(ItemID) : Count + " " + ItemName(ItemID);
		}
	}

	/// <summary>
	/// An expirable item (e.g. a boost that lasts a day), started when the award is given.
	/// </summary>
	[Serializable]
	public class AwardEntryExpirable : AwardEntry
	{
		public string ExpirableID;

		public AwardEntryExpirable(string expirableID)
		{
			ExpirableID = expirableID;
		}

		private AwardEntryExpirable()
		{
		}

		public override void Apply(ISaveGameBase game, string source)
		{
			game.Expirables.Start(ExpirableID, GameTime.Now);
		}

		public override bool IsValid(ISaveGameBase game)
		{
			return ConfigurationFile.Instance == null || ConfigurationFile.Instance.Expirables.Get(ExpirableID) != null;
		}

		public override string GetDisplayString(bool withSymbol)
		{
			ExpirableItem item = ConfigurationFile.Instance != null ? ConfigurationFile.Instance.Expirables.Get(ExpirableID) : null;
			return item != null ? item.Name : ExpirableID;
		}
	}

	/// <summary>
	/// Currency paid out over days: AmountPerDay becomes withdrawable on each calendar day from
	/// StartDate (the day of the purchase counts as the first) until Amount is reached. Withdrawn
	/// counts what has been taken out, and counts towards the currency's balance.
	/// </summary>
	[Serializable]
	public class AwardEntryTrustFund : AwardEntry
	{
		public CurrencyType Type;
		public int Amount;
		public int AmountPerDay;
		public int Withdrawn;
		public DateTime StartDate;

		public AwardEntryTrustFund(CurrencyType type, int amount, int amountPerDay)
		{
			Type = type;
			Amount = amount;
			AmountPerDay = amountPerDay;
		}

		private AwardEntryTrustFund()
		{
		}

		/// <summary>
		/// E.g. 300 at 100 per day, started on the 1st: 100 on the 1st, 200 on the 2nd and 300 from
		/// the 3rd on, less what was withdrawn.
		/// </summary>
		public int GetWithdrawable(DateTime now)
		{
			long days = Math.Max(0, (now.Date - StartDate.Date).Days);
			long accrued = Math.Min((long)Amount, (days + 1) * AmountPerDay);
			return (int)Math.Max(0, accrued - Withdrawn);
		}

		/// <summary>
		/// The day the next part becomes withdrawable; a day already past while a part waits, and
		/// DateTime.MaxValue once all is withdrawn.
		/// </summary>
		public DateTime NextWithdrawalDate
		{
			get
			{
				if (Withdrawn >= Amount || AmountPerDay <= 0)
				{
					return DateTime.MaxValue;
				}
				return StartDate.Date.AddDays(Withdrawn / AmountPerDay);
			}
		}

		/// <summary>
		/// Given outside a purchase, a trust fund is kept in a transaction of its own, named by the
		/// source and the time.
		/// </summary>
		public override void Apply(ISaveGameBase game, string source)
		{
			DateTime now = GameTime.Now;
			TransactionData transaction = new TransactionData(game, source + "@" + now.Ticks, now);
			transaction.Source = source;
			AwardData contents = new AwardData();
			contents.Add(this);
			transaction.Contents = contents;
			game.TransactionsBase.AddTransaction(transaction);
		}

		public override string GetDisplayString(bool withSymbol)
		{
			int days = AmountPerDay > 0 ? (Amount + AmountPerDay - 1) / AmountPerDay : 1;
			return Type.ToString(Amount, withSymbol) + " over " + days + (days == 1 ? " day" : " days");
		}
	}

	/// <summary>
	/// Reads award contents from configuration. A key naming a currency (its code, e.g. "prm", or
	/// its name) gives that amount of it; "trustFund" holds, by currency, "amount" and "perDay";
	/// "expirables" lists expirable item IDs; any other key is an inventory item ID with its count.
	/// For example {"prm": 500, "snowglobe": 2, "trustFund": {"prm": {"amount": 900, "perDay": 100}}}.
	/// </summary>
	public class AwardDataParser
	{
		public static readonly AwardDataParser Instance = new AwardDataParser();

		/// <summary>
		/// Null when there is no dictionary.
		/// </summary>
		public AwardData ConstructFromDictionary(Dictionary<string, object> dict)
		{
			if (dict == null)
			{
				return null;
			}
			AwardData award = new AwardData();
			foreach (KeyValuePair<string, object> pair in dict)
			{
				CurrencyType currency;
				if (pair.Key == "trustFund")
				{
					Dictionary<string, object> funds = pair.Value as Dictionary<string, object>;
					if (funds == null)
					{
						continue;
					}
					foreach (KeyValuePair<string, object> fund in funds)
					{
						Dictionary<string, object> terms = fund.Value as Dictionary<string, object>;
						if (terms != null && TryParseCurrency(fund.Key, out currency))
						{
							award.Add(new AwardEntryTrustFund(currency, ToInt(terms, "amount"), ToInt(terms, "perDay")));
						}
					}
				}
				else if (pair.Key == "expirables")
				{
					IEnumerable ids = pair.Value as IEnumerable;
					if (ids != null)
					{
						foreach (object id in ids)
						{
							award.Add(new AwardEntryExpirable(id.ToString()));
						}
					}
				}
				else if (TryParseCurrency(pair.Key, out currency))
				{
					award.Add(new AwardEntryCurrency(currency, Convert.ToDouble(pair.Value, System.Globalization.CultureInfo.InvariantCulture)));
				}
				else
				{
					award.Add(new AwardEntryInventory(pair.Key, pair.Value == null ? 1 : Convert.ToInt32(pair.Value, System.Globalization.CultureInfo.InvariantCulture)));
				}
			}
			return award;
		}

		private static int ToInt(Dictionary<string, object> dict, string key)
		{
			object value;
			return dict.TryGetValue(key, out value) && value != null ? Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture) : 0;
		}

		private static bool TryParseCurrency(string key, out CurrencyType currency)
		{
			foreach (CurrencyType type in Enum.GetValues(typeof(CurrencyType)))
			{
				if (string.Equals(key, type.GetConfiguration().Code, StringComparison.OrdinalIgnoreCase) ||
					string.Equals(key, type.ToString(), StringComparison.OrdinalIgnoreCase))
				{
					currency = type;
					return true;
				}
			}
			currency = default(CurrencyType);
			return false;
		}
	}
}
