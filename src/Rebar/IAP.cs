using System;
using System.Collections.Generic;
using Rebar.Util;
using Rebar.Analytics;

// It subscribes to events you can subscribe to and logs them for analytics.
namespace Rebar
{
	/// <summary>
	/// All Prime31 billing handlers are attached in the static constructor, so they are wired
	/// exactly once, on first use of any IAP member, before init or a purchase call reaches the
	/// store.
	/// </summary>
	public static class IAP
	{
		public static event EventHandler<IAPProductListReceivedEventArgs> ProductListReceived;
		public static event EventHandler<IAPCompletionEventArgs> PurchaseCompleted;
		public static event EventHandler<EventArgs> UnconsumedPurchasesInitialized;
		public static bool IsUnconsumedPurchasesInitialized { get; private set; }
		private const string CONSUMABLE_PAYLOAD = "consume";
		private const string NON_CONSUMABLE_PAYLOAD = "nonconsume";

		// maps product ID to purchase; will always include non-consumable purchases, may
		// include consumable purchases if they haven't been consumed yet
		public static Dictionary<string, IAPPurchase> UnconsumedPurchases =
			new Dictionary<string, IAPPurchase>();

		// maps product ID to product
		private static Dictionary<string, IAPProduct> ReceivedProducts =
			new Dictionary<string, IAPProduct>();

		// kicks off logging for purchase started
		// kicked off these places:
		// - IAP.purchaseConsumableProduct
		// - IAP.purchaseNonconsumableProduct
		private static void LogPurchaseStarted(string productID)
		{
			RebarAnalyticsEvents.InAppPurchaseStarted(productID);
		}

		// kicks off logging for purchase complete
		// kicked off when a non-consumable purchase succeeds or a consumable
		// purchase has been consumed
		private static void LogPurchaseComplete(IAPPurchase purchase)
		{
			IAPProduct product;
			if (ReceivedProducts.TryGetValue(purchase.ProductID, out product))
			{
				RebarAnalyticsEvents.InAppPurchaseCompleted(purchase, product);
			}
		}

		static IAP()
		{
			Prime31.GoogleIABManager.queryInventorySucceededEvent +=
				delegate (List<Prime31.GooglePurchase> purchases,
					List<Prime31.GoogleSkuInfo> skus)
				{
					foreach (var purchase in purchases)
					{
						var iapPurchase = new IAPPurchase(purchase);
						// Keyed by product ID, so a second owned purchase of the same product
						// replaces the earlier entry.
						UnconsumedPurchases[purchase.productId] = iapPurchase;
						// Only consumable purchases are replayed as completions on an inventory
						// query, so their owner can grant and consume them again.
						if (purchase.developerPayload == CONSUMABLE_PAYLOAD)
						{
							// kick off purchase completed callback for consumable
							// purchases; for non-consumables, this is called when you
							// restore them
							OnPurchaseCompleted(new IAPCompletionEventArgs(iapPurchase));
						}
					}

					// Raised before the product list, so its handlers already see every owned
					// purchase. It fires only once, even if the inventory is queried again.
					OnUnconsumedPurchasesInitialized();

					List<IAPProduct> products = new List<IAPProduct>();
					foreach (var sku in skus)
					{
						products.Add(new IAPProduct(sku));
					}
					OnProductListReceived(new IAPProductListReceivedEventArgs(products));
				};
			Prime31.GoogleIABManager.queryInventoryFailedEvent +=
				delegate (string error)
				{
					// Tell error
					OnProductListReceived(new IAPProductListReceivedEventArgs(error));
				};

			Prime31.GoogleIABManager.purchaseSucceededEvent +=
				delegate(Prime31.GooglePurchase purchase)
				{
					var iapPurchase = new IAPPurchase(purchase);
					// The purchase is stored and reported as completed only after signature
					// verification succeeds. On failure the fraud flag is set, a failed completion
					// is raised and nothing is stored.
					SignatureVerificator.VerifyPurchase(iapPurchase, () =>
						{
							UnconsumedPurchases[iapPurchase.ProductID] = iapPurchase;
							if (purchase.developerPayload == NON_CONSUMABLE_PAYLOAD)
							{
								// kick off purchase completed callback for non-
								// consumable purchases; for consumables, this is called
								// after it's consumed
								LogPurchaseComplete(iapPurchase);
							}
							OnPurchaseCompleted(new IAPCompletionEventArgs(iapPurchase));
						},
						(error) =>
						{
							Rebar.Sauron.RequestParameters.Instance.IapFraud = true;
							OnPurchaseCompleted(new IAPCompletionEventArgs(false, error, false));
						});
				};
			Prime31.GoogleIABManager.purchaseFailedEvent +=
				delegate(string error, int response)
				{
					if (response == -1002 && error.Contains("Null data in IAB result"))
					{
						// the purchase might actually have succeeded;
						// check for leaving the store
						OnPurchaseCompleted(new IAPCompletionEventArgs(true, error, true));
						// purchaseSucceededEvent might happen later; if so, we'll let
						// this duplicate one go up and then the repeats get filtered
						// out elsewhere
					}
					else
					{
						// Only response -1005 sets the first flag; every other failure passes
						// false.
						OnPurchaseCompleted(new IAPCompletionEventArgs(response == -1005, error, false));
					}
				};

			Prime31.GoogleIABManager.consumePurchaseSucceededEvent +=
				delegate (Prime31.GooglePurchase purchase)
				{
					// Removing the entry lets the consumable be bought again. If consuming fails,
					// the entry stays until a later inventory query.
					UnconsumedPurchases.Remove(purchase.productId);
					// kick off purchase completed callback for consumable
					// purchases; for non-consumables, this is called when you restore
					LogPurchaseComplete(new IAPPurchase(purchase));
				};
			Prime31.GoogleIABManager.consumePurchaseFailedEvent +=
				delegate (string error)
				{
					// We'll try again later, either with the next session or by hitting the
					// Store and getting all owned purchases again
				};
		}

		private static void OnPurchaseCompleted(IAPCompletionEventArgs args)
		{
			// Copied to a local so that an unsubscribe between the null check and the call cannot
			// null the delegate.
			EventHandler<IAPCompletionEventArgs> handler = PurchaseCompleted;
			if (handler != null)
			{
				handler(typeof(IAP), args);
			}
		}

		private static void OnProductListReceived(IAPProductListReceivedEventArgs args)
		{
			// A result without a product list leaves the cached products as they were, so
			// completion logging still finds the last known products.
			if (args.Products != null)
			{
				// Cleared before refilling so products no longer returned stop being found; a
				// duplicate ID keeps the last product.
				ReceivedProducts.Clear();
				foreach (var product in args.Products)
				{
					ReceivedProducts[product.ProductId] = product;
				}
			}
			EventHandler <IAPProductListReceivedEventArgs> handler = ProductListReceived;
			if (handler != null)
			{
				handler(typeof(IAP), args);
			}
		}

		private static void OnUnconsumedPurchasesInitialized()
		{
			if (!IsUnconsumedPurchasesInitialized)
			{
				IsUnconsumedPurchasesInitialized = true;
				EventHandler<EventArgs> handler = UnconsumedPurchasesInitialized;
				if (handler != null)
				{
					handler(typeof(IAP), new EventArgs());
				}
			}
		}

		public static void init(string androidPublicKey)
		{
			Prime31.GoogleIAB.init(androidPublicKey);
		}

		public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus)
		{
			Prime31.GoogleIAB.queryInventory(androidSkus);
		}

		/// <summary>
		/// Purchases a consumable product.
		/// </summary>
		public static void purchaseConsumableProduct(string productId)
		{
			LogPurchaseStarted(productId);
			Prime31.GoogleIAB.purchaseProduct(productId, CONSUMABLE_PAYLOAD);
		}

		/// <summary>
		/// Purchases the nonconsumable product.
		/// </summary>
		public static void purchaseNonconsumableProduct(string productId)
		{
			LogPurchaseStarted(productId);
			Prime31.GoogleIAB.purchaseProduct(productId, NON_CONSUMABLE_PAYLOAD);
		}

		/// <summary>
		/// Consumes product mainly for consumable IAP.
		/// </summary>
		public static void consumePurchase(IAPPurchase purchase)
		{
			// Purchases whose payload is not the consumable marker are never consumed and stay in
			// UnconsumedPurchases.
			if (purchase.Payload == CONSUMABLE_PAYLOAD)
			{
				Prime31.GoogleIAB.consumeProduct(purchase.ProductID);
			}
		}

		/// <summary>
		/// Restores the completed transactions.
		/// </summary>
		public static void restoreCompletedTransactions()
		{
			// Google keeps what was bought in the inventory: asking for it again reports the owned
			// purchases anew.
			IsUnconsumedPurchasesInitialized = false;
			Prime31.GoogleIAB.queryInventory(new List<string>(ReceivedProducts.Keys).ToArray());
		}
	}
}
