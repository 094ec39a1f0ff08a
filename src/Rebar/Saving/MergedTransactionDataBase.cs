using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Analytics;

namespace Rebar.Saving
{
	/// <summary>
	/// The transactions of a save: claimed ones count towards the inventory and currencies,
	/// unclaimed ones (redeemed promo codes) wait until the player has been shown them. Saves are
	/// merged by joining their transactions, each identifier once.
	/// </summary>
	[Serializable]
	public class MergedTransactionDataBase : ReflectionSerializable
	{
		public List<TransactionData> Transactions = new List<TransactionData>();
		public List<TransactionData> UnclaimedTransactions = new List<TransactionData>();

		[DoNotSerialize]
		private ISaveGameBase game;

		public void BecomeCurrentGame(ISaveGameBase game)
		{
			this.game = game;
		}

		public bool TransactionExists(string identifier)
		{
			return Find(Transactions, identifier) != null || Find(UnclaimedTransactions, identifier) != null;
		}

		/// <summary>
		/// A transaction whose identifier is already in the save is not added again.
		/// </summary>
		public void AddTransaction(TransactionData transaction)
		{
			if (TransactionExists(transaction.Identifier))
			{
				return;
			}
			Transactions.Add(transaction);
			Applied(transaction, Currency.CurrencySourceType.Purchased);
		}

		public void AddUnclaimedTransaction(TransactionData transaction)
		{
			if (TransactionExists(transaction.Identifier))
			{
				return;
			}
			UnclaimedTransactions.Add(transaction);
		}

		public List<TransactionData> GetUnclaimedTransactions()
		{
			return new List<TransactionData>(UnclaimedTransactions);
		}

		/// <summary>
		/// Moves an unclaimed transaction to the claimed ones, so its contents count from now on.
		/// </summary>
		public void ClaimTransaction(TransactionData transaction)
		{
			if (!UnclaimedTransactions.Remove(transaction))
			{
				return;
			}
			Transactions.Add(transaction);
			Applied(transaction, Currency.CurrencySourceType.EarnedFromPromoCode);
			if (game != null)
			{
				RebarAnalyticsEvents.PromoCodeRedeemed(transaction, transaction.Source);
			}
			SaveIfCurrent();
		}

		/// <summary>
		/// How many of an item the claimed transactions give. A currency counts under its
		/// inventory ID (Currency.InventoryID), with what was withdrawn from its trust funds.
		/// </summary>
		public int GetInventory(string id)
		{
			int count = 0;
			foreach (TransactionData transaction in Transactions)
			{
				if (transaction.Contents == null)
				{
					continue;
				}
				foreach (AwardEntry entry in transaction.Contents)
				{
					AwardEntryInventory inventory = entry as AwardEntryInventory;
					AwardEntryCurrency currency = entry as AwardEntryCurrency;
					AwardEntryTrustFund trustFund = entry as AwardEntryTrustFund;
					if (inventory != null && inventory.ItemID == id)
					{
						count += inventory.Count;
					}
					else if (currency != null && Currency.InventoryID(currency.Type) == id)
					{
						count += (int)currency.Amount;
					}
					else if (trustFund != null && Currency.InventoryID(trustFund.Type) == id)
					{
						count += trustFund.Withdrawn;
					}
				}
			}
			return count;
		}

		public int GetWithdrawableCurrency(DateTime now, CurrencyType type)
		{
			return TrustFunds(type).Sum(e => e.GetWithdrawable(now));
		}

		public int GetTotalRemainingTrustFundBalance(CurrencyType type)
		{
			return TrustFunds(type).Sum(e => e.Amount - e.Withdrawn);
		}

		public List<TransactionData> GetTransactionsWithWithdrawableCurrency(DateTime now, CurrencyType type)
		{
			return Transactions.Where(t => t.Contents != null && t.Contents.OfType<AwardEntryTrustFund>().Any(e => e.Type == type && e.GetWithdrawable(now) > 0)).ToList();
		}

		/// <summary>
		/// Takes out everything the trust funds allow at now; the currencies' balances grow by it.
		/// </summary>
		public void WithdrawAll(DateTime now)
		{
			foreach (TransactionData transaction in Transactions)
			{
				if (transaction.Contents == null)
				{
					continue;
				}
				foreach (AwardEntryTrustFund trustFund in transaction.Contents.OfType<AwardEntryTrustFund>())
				{
					int amount = trustFund.GetWithdrawable(now);
					if (amount > 0)
					{
						trustFund.Withdrawn += amount;
						if (game != null)
						{
							game.Currency.GetCurrency(trustFund.Type).ReportGained(amount, transaction.Source, Currency.CurrencySourceType.Withdrawn);
						}
					}
				}
			}
			SaveIfCurrent();
		}

		/// <summary>
		/// Adds the other save's transactions that this one lacks. For one both have, the larger
		/// withdrawal of each trust fund is kept, so nothing is withdrawn twice.
		/// </summary>
		public void Merge(MergedTransactionDataBase other)
		{
			foreach (TransactionData transaction in other.Transactions)
			{
				TransactionData mine = Find(Transactions, transaction.Identifier);
				if (mine == null)
				{
					TransactionData unclaimed = Find(UnclaimedTransactions, transaction.Identifier);
					if (unclaimed != null)
					{
						UnclaimedTransactions.Remove(unclaimed);
					}
					Transactions.Add(transaction);
				}
				else if (mine.Contents != null && transaction.Contents != null)
				{
					List<AwardEntryTrustFund> theirs = transaction.Contents.OfType<AwardEntryTrustFund>().ToList();
					List<AwardEntryTrustFund> ours = mine.Contents.OfType<AwardEntryTrustFund>().ToList();
					for (int i = 0; i < Math.Min(theirs.Count, ours.Count); i++)
					{
						ours[i].Withdrawn = Math.Max(ours[i].Withdrawn, theirs[i].Withdrawn);
					}
				}
			}
			foreach (TransactionData transaction in other.UnclaimedTransactions)
			{
				if (!TransactionExists(transaction.Identifier))
				{
					UnclaimedTransactions.Add(transaction);
				}
			}
		}

		private IEnumerable<AwardEntryTrustFund> TrustFunds(CurrencyType type)
		{
			return Transactions.Where(t => t.Contents != null).SelectMany(t => t.Contents.OfType<AwardEntryTrustFund>()).Where(e => e.Type == type);
		}

		private static TransactionData Find(List<TransactionData> transactions, string identifier)
		{
			return transactions.FirstOrDefault(t => t.Identifier == identifier);
		}

		/// <summary>
		/// Reports the currency a transaction gives and starts its expirable items.
		/// </summary>
		private void Applied(TransactionData transaction, Currency.CurrencySourceType sourceType)
		{
			if (game == null || transaction.Contents == null)
			{
				return;
			}
			foreach (AwardEntry entry in transaction.Contents)
			{
				AwardEntryCurrency currency = entry as AwardEntryCurrency;
				AwardEntryExpirable expirable = entry as AwardEntryExpirable;
				if (currency != null)
				{
					game.Currency.GetCurrency(currency.Type).ReportGained((int)currency.Amount, transaction.Source, sourceType);
				}
				else if (expirable != null)
				{
					game.Expirables.Start(expirable.ExpirableID, transaction.Date);
				}
			}
		}

		private void SaveIfCurrent()
		{
			if (game != null && AbstractSaveManager.AbstractInstance != null && AbstractSaveManager.AbstractInstance.CurrentSaveGameBase == game)
			{
				AbstractSaveManager.AbstractInstance.SaveData(false);
			}
		}
	}
}
