using System.Collections.Generic;
using Rebar.Analytics;

namespace Rebar.Saving
{
	/// <summary>
	/// One currency of a save. Its balance is the save's inventory count under InventoryID: what
	/// was earned in game or from offer walls, plus what claimed transactions give (purchases,
	/// promo codes, trust fund withdrawals), less what was spent.
	/// </summary>
	public class Currency
	{
		/// <summary>
		/// Where currency came from. The values index CurrencyConfiguration.SourceEvents.
		/// </summary>
		public enum CurrencySourceType
		{
			EarnedFromPromoCode,
			EarnedInGame,
			Purchased,
			Withdrawn,
			EarnedFromTapjoy
		}

		private readonly ISaveGameBase game;
		private readonly CurrencyManager manager;

		public readonly CurrencyType Type;

		/// <summary>
		/// Added to the balance for display only, e.g. while an award is still flying to the
		/// counter. It is not saved.
		/// </summary>
		public int Offset;

		public Currency(ISaveGameBase game, CurrencyManager manager, CurrencyType type)
		{
			this.game = game;
			this.manager = manager;
			Type = type;
		}

		public static string InventoryID(CurrencyType type)
		{
			return "Currency." + type;
		}

		public int Balance
		{
			get { return game.Inventory[InventoryID(Type)]; }
		}

		public int DisplayBalance
		{
			get { return Balance + Offset; }
		}

		/// <summary>
		/// Takes amount from the balance for the reason given by location. With too little, nothing
		/// is taken and the result is false.
		/// </summary>
		public bool Spend(int amount, string location)
		{
			if (!game.Inventory.Spend(InventoryID(Type), amount))
			{
				return false;
			}
			if (manager.IsCurrent)
			{
				RebarAnalyticsEvents.CurrencySpent(Type, location, amount);
			}
			return true;
		}

		public void AwardInGame(int amount, string source)
		{
			if (amount <= 0)
			{
				return;
			}
			game.Inventory.AwardInGame(InventoryID(Type), amount);
			ReportGained(amount, source, CurrencySourceType.EarnedInGame);
		}

		/// <summary>
		/// Offer walls report the total they have paid so far; the part not yet credited is added
		/// to the balance, so the same total credited twice adds nothing.
		/// </summary>
		public void UpdateTotalAwardedFromOffers(int total)
		{
			Dictionary<string, int> totals = game.GameDataBase.CurrencyFromOffers;
			int credited;
			totals.TryGetValue(Type.ToString(), out credited);
			if (total <= credited)
			{
				return;
			}
			totals[Type.ToString()] = total;
			game.Inventory.AwardInGame(InventoryID(Type), total - credited);
			if (manager.IsCurrent)
			{
				RebarAnalyticsEvents.CurrencyFromAds(Type, total - credited);
			}
		}

		/// <summary>
		/// Reports currency given to the current save to analytics and quests.
		/// </summary>
		public void ReportGained(int amount, string source, CurrencySourceType sourceType)
		{
			if (manager.IsCurrent)
			{
				RebarAnalyticsEvents.CurrencyGained(Type, source, sourceType, amount);
			}
		}
	}
}

namespace Rebar.Economy
{
}
