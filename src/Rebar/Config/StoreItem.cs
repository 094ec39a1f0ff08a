using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Saving;
using Rebar.Util;
using Rebar.Analytics;
using UnityEngine;

namespace Rebar.Config
{
	/// <summary>
	/// Represents an item that can be purchased from a Store.
	/// </summary>
	public abstract class StoreItem : Item
    {
		private EvaluatorFunc priceFunction;
		private string displayPrice;
		public readonly CurrencyType? VirtualCurrency;
		public readonly InAppPurchase Product;
		public readonly string[] Tags;

		/// <summary>
		/// An item is either an in-app purchase or a priced item. A non-empty "iapID" wins over
		/// "price". Throws ArgumentException if the IAP ID is unknown, or if neither an IAP ID nor
		/// a price is given.
		/// </summary>
		protected StoreItem(ConfigurationFile config, Dictionary<string, object> dict, int sortOrder) : base(dict, sortOrder)
		{
			Tags = dict.GetList<string>("tags").Select(e => e.ToString()).ToArray();

			string productID = dict.Get("iapID", null);
			string priceStr = dict.Get("price", null);

			if (!String.IsNullOrEmpty(productID))
			{
				VirtualCurrency = null;
				priceFunction = null;
				Product = config.InAppPurchases.Get(productID);
				if (Product == null)
				{
					throw new ArgumentException("Store item ID " + ID + " (" + Name + ") has an invalid IAP ID: " + productID);
				}
				// An empty price is treated as absent, so DisplayPrice falls back to the store
				// price in Product.Price.
				if (String.Empty.Equals(priceStr))
				{
					priceStr = null;
				}
				displayPrice = priceStr;
			}
			else
			{
				if (String.IsNullOrEmpty(priceStr))
				{
					throw new ArgumentException("Store item ID " + ID + " (" + Name + ") has no price and no In App Purchase ID. All items must reference an IAP product, or have a price, even if it is ¢0");
				}
				CurrencyType parsedVirtualCurrency;
				bool shouldPreloadPrice;
				if (CurrencyConfiguration.ParseCurrency(priceStr, out parsedVirtualCurrency, out priceFunction, out shouldPreloadPrice))
				{
					VirtualCurrency = parsedVirtualCurrency;
					if (shouldPreloadPrice) // So that we don't try to call the evaluator from another thread
					{
						displayPrice = DisplayPrice; // Causes price to be evaluated now, so that it won't be later in UI code, which typically runs on non-main thread
					}
				}
				else
				{
					// The price text did not parse as a currency, so it is shown verbatim and
					// Price returns -1.
					VirtualCurrency = null;
					priceFunction = null;
					displayPrice = priceStr;	// Non virtual currency items won't ever have dynamic evaluation (PriceFunc) or currency expression evaluation
												// so we just use the price as a display price
				}
			}

			string expirableItemEvaluatorIdStr = dict.Get("expiringItem", null);
			if (expirableItemEvaluatorIdStr != null)
			{
				ExpiringItem = config.Expirables.Get(expirableItemEvaluatorIdStr);
			}
		}
		public static IPurchaseResultFactory PurchaseResultFactory { get; set; }

		/// <summary>
		/// Gets the price of this item, or -1 if it has no price function
		/// </summary>
		public int Price
		{
			get
			{
				if (priceFunction == null)
				{
					return -1;
				}
				// Evaluated on every read with a null context.
				return (int)priceFunction(null);
			}
		}

		/// <summary>
		/// Order: explicit display text first, then the IAP store price, then the formatted
		/// currency amount. A negative Price is shown as 0, so -1 displays as 0.
		/// </summary>
		public string DisplayPrice 
		{
			get
			{
				if (displayPrice == null && Product != null) //Check for null Product because XL_StoreSkinItem may not have an IAP 
				{
					return Product.Price;
				}
				if (displayPrice == null && VirtualCurrency != null)
				{
					return VirtualCurrency.Value.ToString(Mathf.Max(0, Price), false);
				}
				return displayPrice;
			}
		}

		public ExpirableItem ExpiringItem { get; protected set; }

		public bool HasTag(string tag)
		{
			foreach (var itemTag in Tags)
			{
				if (itemTag == tag)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Hidden or locked items return an invalid result before anything is spent. The IAP path
		/// returns a deferred result that is finished in the store callback. The currency path
		/// completes before returning.
		/// </summary>
		public virtual IPurchaseResult Purchase(ISaveGameBase game, string location, int quantity = 1, EvaluatorVariables context = null)
		{
			if (PurchaseResultFactory == null)
			{
				PurchaseResultFactory = new DefaultPurchaseResultFactory();
			}
			if (GetHidden(game, context) || !GetUnlocked(game, context))
			{
				return PurchaseResultFactory.CreateInvalidPurchaseResult();
			}
			if (Product != null)
			{
				var ret = PurchaseResultFactory.CreateDeferredPurchaseResult();
				bool handled = Product.Purchase(result =>
				{
					if (result.Success)
					{
						// The transaction is keyed by the store's purchase ID. Goods are awarded
						// before the transaction is recorded.
						var transaction = new TransactionData(game, result.Purchase.PurchaseID, GameTime.Now);
						transaction.Source = Product.ProductID;
						AwardGoods(game, quantity, transaction);
						game.TransactionsBase.AddTransaction(transaction);
						RebarAnalyticsEvents.StoreItemPurchased(this, quantity);

						ret.Finish(DeferredPurchaseResultState.Success);
						// Saving and consuming happen only for the current save game. Consume
						// follows SaveData, so the purchase is consumed only after the awarded
						// goods are written.
						if (AbstractSaveManager.AbstractInstance.CurrentSaveGameBase == game)
						{
							AbstractSaveManager.AbstractInstance.SaveData(false);
							Product.ConsumePurchase();
						}
					}
					else if (result.Canceled)
					{
						ret.Finish(DeferredPurchaseResultState.Cancel);
					}
					else if (result.Error != null)
					{
						ret.Finish(DeferredPurchaseResultState.Failure, result.Error);
					}
				});
				// A purchase the product did not handle finishes as Cancel.
				if (!handled)
				{
					ret.Finish(DeferredPurchaseResultState.Cancel);
				}
				return ret;
			}
			else
			{
				// Total cost is the unit price times the quantity, e.g. 50 × 3 = 150.
				int price = Price * quantity;
				if (game.Currency.GetCurrency((CurrencyType)VirtualCurrency).Spend(price, location))
				{
					RebarAnalyticsEvents.StoreItemPurchased(this, quantity);
					AwardGoods(game, quantity, null);
					if (AbstractSaveManager.AbstractInstance.CurrentSaveGameBase == game)
					{
						AbstractSaveManager.AbstractInstance.SaveData(false);
					}
					return PurchaseResultFactory.CreateSuccessPurchaseResult();
				}
				else
				{
					// Reports the shortfall, e.g. price 150 with balance 100 gives 50.
					return PurchaseResultFactory.CreateFailurePurchaseResult((CurrencyType)VirtualCurrency,
						price - game.Currency.GetCurrency((CurrencyType)VirtualCurrency).Balance, location);
				}
			}
		}

		protected abstract void AwardGoods(ISaveGameBase game, int quantity, TransactionData transaction);

		/// <summary>
		/// Config variable name, e.g. ID "pack1" gives "StoreItem.pack1.Unlocked".
		/// </summary>
		public string UnlockedVariable
		{
			get { return String.Format("StoreItem.{0}.Unlocked", ID); }
		}

		public string HiddenVariable
		{
			get { return String.Format("StoreItem.{0}.Hidden", ID); }
		}

		/// <summary>
		/// Return true if and only iff this store item has an associated Product, and that Product is not valid,
		/// according to GetValidity().
		/// Returns false if Product is null
		/// </summary>
		public bool HasInvalidProduct()
		{
			return Product != null && Product.Validity != InAppPurchaseValidity.Valid;
		}

        /// <summary>
        /// Without a save game, the given context, possibly null, is passed on unchanged. Otherwise
        /// the save game's values are added into the caller's context object, or into a new one.
        /// </summary>
        private static EvaluatorVariables CreateSaveGameContext(ISaveGameBase saveGame, EvaluatorVariables existingContext)
        {
            if (saveGame != null)
            {
                existingContext = existingContext ?? new EvaluatorVariables();
                saveGame.AddToContext(existingContext);
                return existingContext;
            }
            return existingContext;
        }

        /// <summary>
        /// Returns the unlocked status of this store item for the specified save game.
        /// The unlock status uses the UnlockedVariable to get the unlock status from the CurrentSaveGame.
        /// If CurrentSaveGame is null, UnlockedDefault is returned
        /// </summary>
        public virtual bool GetUnlocked(ISaveGameBase saveGame = null, EvaluatorVariables context = null)
        {
            // Items count as unlocked unless configuration says otherwise. Hidden defaults to
            // false.
            return ConfigurationFile.Instance.GetBoolValue(UnlockedVariable, CreateSaveGameContext(saveGame, context), true);
        }

        /// <summary>
        /// Returns the hidden status of this store item for the specified save game.
        /// The hidden status uses the HiddenVariable to get the hidden status from the CurrentSaveGame.
        /// </summary>
        public virtual bool GetHidden(ISaveGameBase saveGame = null, EvaluatorVariables context = null)
        {
            return ConfigurationFile.Instance.GetBoolValue(HiddenVariable, CreateSaveGameContext(saveGame, context), false);
        }

		/// <summary>
		/// Return true if and only when this item can be purchased.
		/// If this item is an IAP, will return true (regardless of saveGame state)
		/// If this item is a currency item, will return whether the user has enough currency to buy it in the specified saveGame
		/// </summary>
		public bool IsAffordable(ISaveGameBase saveGame)
		{
			// IAP items always count as affordable. Currency items compare the balance with the
			// price of one unit.
			return VirtualCurrency == null || saveGame.Currency.GetCurrency((CurrencyType)VirtualCurrency).Balance >= Price;
		}

		/// <summary>
		/// Returns true if the store item can be purchased.
		/// Uses IsAffordable (when item is currency), IsHidden (no), IsUnlocked (true)
		/// </summary>
		public bool CanPurchase(ISaveGameBase saveGame, EvaluatorVariables context = null)
		{
			return IsAffordable(saveGame) && !GetHidden(saveGame, context) && GetUnlocked(saveGame, context);
		}

		public virtual string PrimaryInventoryItem
		{
			get { return null; }
		}
	}
}
