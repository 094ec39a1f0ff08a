/*
 * Holds one player's save: identity, game data and merged transactions, plus a promo code redeemer
 * and currency, expirables and inventory managers built on top of them. Both constructors set the
 * data fields first and then create helpers that read them back through this object. Merging
 * copies identity only when this save has none, and only the overload that takes a save game
 * merges transactions. Becoming or resigning as the current game goes to transactions, promo codes
 * and currency first, then to the subclass hooks.
 */
using Rebar.Util;
using System.Collections.Generic;

namespace Rebar.Saving
{
	public class SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer> : ISaveGameBase where TMainData : MainDataBase<TGameData, TMergedTransactionData> where TGameData : GameDataBase where TMergedTransactionData : MergedTransactionDataBase where TPromoCodeRedeemer : PromoCodeRedeemer, new()
	{
		public SaveGameBase(TMainData data)
		{
            identity = data.IdentityData;
            gameData = data.GameData;
            transactions = data.TransactionData;
			// The data fields have to be set before this point, because InventoryManager reads the
			// transactions and the inventory in its constructor and keeps them.
			PromoCodes = new TPromoCodeRedeemer();
			// Gives the redeemer its save back, because HandleCode reads and adds transactions
			// through it.
			PromoCodes.SaveGame = this;
			this.Currency = new CurrencyManager(this);
            this.Expirables = new ExpirablesManager(this);
            this.Inventory = new InventoryManager(this);
        }

		/// <summary>
		/// Same wiring as the main-data constructor, but with the three parts passed separately.
		/// </summary>
		public SaveGameBase(TGameData gameData, IdentityData identities, TMergedTransactionData transactions)
		{
            identity = identities;
			this.gameData = gameData;
			this.transactions = transactions;
			PromoCodes = new TPromoCodeRedeemer();
			PromoCodes.SaveGame = this;
			this.Currency = new CurrencyManager(this);
            this.Expirables = new ExpirablesManager(this);
            this.Inventory = new InventoryManager(this);
        }
		
		private readonly IdentityData identity;
		
        public IdentityData Identity
		{
			get { return identity; }
		}

        private TGameData gameData;
		
		public TGameData GameData
		{
			get { return gameData; }
		}
		
		public GameDataBase GameDataBase
		{
			get { return gameData; }
		}

        private TMergedTransactionData transactions;

		public TMergedTransactionData Transactions
		{
			get { return transactions; }
		}
		
		public MergedTransactionDataBase TransactionsBase
		{
			get { return transactions; }
		}

		public TPromoCodeRedeemer PromoCodes { get; private set; }
		
		public PromoCodeRedeemer PromoCodesBase
		{
			get { return PromoCodes; }
		}

		public CurrencyManager Currency { get; private set; }

        public ExpirablesManager Expirables { get; private set; }

        public InventoryManager Inventory { get; private set; }

        /// <summary>
        /// Takes identity from other only when this save has no ID, and copies all three identity
        /// fields together; transactions are not merged here.
        /// </summary>
        public virtual void Merge(TMainData other)
		{
            if (string.IsNullOrEmpty(Identity.ID)) {
                Identity.ID = other.IdentityData.ID;
                Identity.IdentityName = other.IdentityData.IdentityName;
                Identity.Provider = other.IdentityData.Provider;
            }
		}
		
		/// <summary>
		/// Fills a missing identity the same way, then always merges other's transactions into this
		/// save's.
		/// </summary>
		public virtual void Merge(SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer> other)
		{
            if (string.IsNullOrEmpty(Identity.ID)) {
                Identity.ID = other.Identity.ID;
                Identity.IdentityName = other.Identity.IdentityName;
                Identity.Provider = other.Identity.Provider;
            }
			Transactions.Merge(other.Transactions);
		}

		/// <summary>
		/// True when either the transactions or the game data has nontrivial content.
		/// </summary>
		public virtual bool HasNontrivialData()
		{
			return Transactions.HasNontrivialData() || GameData.HasNontrivialData();
		}

		/// <summary>
		/// Short-circuits, so transactions are not validated when the game data fails.
		/// </summary>
		public virtual bool Validate()
		{
			return GameData.Validate() && Transactions.Validate();
		}
		
		public virtual void CollectDifferences(SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer> originalGame, List<Difference> differences, CollectDifferencesContext context)
		{
			// The context points at this save before any collector runs, so nested collectors can
			// reach it.
			context.SaveGame = this;
			GameData.CollectDifferences(originalGame.GameData, differences, "Game", context);
            // Identity changes are recorded field by field under the "Identity" group, comparing
            // the original value with the current one.
            Difference.AddNewIfDifferent(differences, "Identity", "ID", originalGame.Identity.ID, Identity.ID);
            Difference.AddNewIfDifferent(differences, "Identity", "IdentityName", originalGame.Identity.IdentityName, Identity.IdentityName);
            Difference.AddNewIfDifferent(differences, "Identity", "Provider", originalGame.Identity.Provider, Identity.Provider);
			Transactions.CollectDifferences(originalGame.Transactions, differences, "Transactions", context);
		}

		/// <summary>
		/// Transactions are told first, before the promo code redeemer and currency managers, and
		/// the subclass hook runs last.
		/// </summary>
		public void BecomeCurrentGameBase()
		{
            Transactions.BecomeCurrentGame(this);
			PromoCodes.BecomeCurrentGame();
			Currency.BecomeCurrentGame();
			BecomeCurrentGame();
		}
		
		public void ResignCurrentGameBase()
		{
			PromoCodes.ResignCurrentGame();
			Currency.ResignCurrentGame();
			ResignCurrentGame();
		}

		/// <summary>
		/// Empty hooks for subclasses, run after the built-in helpers have switched.
		/// </summary>
		public virtual void BecomeCurrentGame()
		{

		}

		public virtual void ResignCurrentGame()
		{

		}
		
		public void AddToContext(EvaluatorVariables context)
		{
			context.SetContextValue("SaveGame", this);
		}
		
		internal TMainData LastSaveData;
	}
}
