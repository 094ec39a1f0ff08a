using System.Collections.Generic;

namespace Rebar.Saving
{
	/// <summary>
	/// The currencies of one save. Only the current save reports currency to analytics, so a save
	/// built to look ahead (e.g. an empty one) reports nothing.
	/// </summary>
	public class CurrencyManager
	{
		private readonly ISaveGameBase game;
		private readonly Dictionary<CurrencyType, Currency> currencies = new Dictionary<CurrencyType, Currency>();

		public CurrencyManager(ISaveGameBase game)
		{
			this.game = game;
		}

		public bool IsCurrent { get; private set; }

		public Currency GetCurrency(CurrencyType type)
		{
			Currency currency;
			if (!currencies.TryGetValue(type, out currency))
			{
				currency = new Currency(game, this, type);
				currencies[type] = currency;
			}
			return currency;
		}

		public void BecomeCurrentGame()
		{
			IsCurrent = true;
		}

		public void ResignCurrentGame()
		{
			IsCurrent = false;
		}
	}
}
