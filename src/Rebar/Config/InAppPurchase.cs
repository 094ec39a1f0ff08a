using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Util;

namespace Rebar.Config
{
	public enum InAppPurchaseValidity
	{
		/// <summary>
		/// The store has not answered yet.
		/// </summary>
		Unknown,
		Valid,
		/// <summary>
		/// The store does not sell this product.
		/// </summary>
		Invalid,
	}

	/// <summary>
	/// A product sold by the platform store. It learns its price and validity when the store lists
	/// its products, and posts "InAppPurchaseProductLoaded" (sender: this) then.
	/// </summary>
	public class InAppPurchase
	{
		public const string ProductLoadedNotification = "InAppPurchaseProductLoaded";
		public const string RestoredNotification = "InAppPurchaseRestored";

		public readonly string ProductID;
		public readonly bool Consumable;

		Action<IAPCompletionEventArgs> pendingCallback;
		IAPPurchase lastPurchase;

		public InAppPurchase(Dictionary<string, object> dict)
		{
			ProductID = dict.Get("productID", (string)null);
			Consumable = dict.Get("consumable", true);
			Validity = InAppPurchaseValidity.Unknown;
		}

		public InAppPurchaseValidity Validity { get; private set; }

		/// <summary>
		/// The store's listing, once it has answered.
		/// </summary>
		public IAPProduct Product { get; private set; }

		/// <summary>
		/// The store's price text, or null until the store has answered.
		/// </summary>
		public string Price
		{
			get { return Product != null ? Product.FormattedPrice : null; }
		}

		internal void SetProduct(IAPProduct product)
		{
			Product = product;
			Validity = product != null ? InAppPurchaseValidity.Valid : InAppPurchaseValidity.Invalid;
			NotificationCenter.DefaultCenter.PostNotification(ProductLoadedNotification, this);
		}

		/// <summary>
		/// Starts a store purchase; the callback gets its end. Returns false (and never calls back)
		/// when the product is not valid or another purchase of it is under way.
		/// </summary>
		public bool Purchase(Action<IAPCompletionEventArgs> callback)
		{
			if (Validity != InAppPurchaseValidity.Valid || pendingCallback != null)
			{
				return false;
			}
			pendingCallback = callback;
			IAP.PurchaseCompleted += OnPurchaseCompleted;
			if (Consumable)
			{
				IAP.purchaseConsumableProduct(ProductID);
			}
			else
			{
				IAP.purchaseNonconsumableProduct(ProductID);
			}
			return true;
		}

		void OnPurchaseCompleted(object sender, IAPCompletionEventArgs args)
		{
			// Another product's success is not ours; a failure has no product and ends the purchase
			// under way.
			if (args.Purchase != null && args.Purchase.ProductID != ProductID)
			{
				return;
			}
			IAP.PurchaseCompleted -= OnPurchaseCompleted;
			var callback = pendingCallback;
			pendingCallback = null;
			if (args.Success)
			{
				lastPurchase = args.Purchase;
			}
			if (callback != null)
			{
				callback(args);
			}
		}

		/// <summary>
		/// Tells the store that the last purchase was granted, so a consumable can be bought again.
		/// </summary>
		public void ConsumePurchase()
		{
			if (lastPurchase != null)
			{
				IAP.consumePurchase(lastPurchase);
				lastPurchase = null;
			}
		}

		internal void Restore(IAPPurchase purchase)
		{
			NotificationCenter.DefaultCenter.PostNotification(RestoredNotification, this,
				new Dictionary<string, object> { { "args", new IAPCompletionEventArgs(purchase) } });
		}
	}

	/// <summary>
	/// The products of a configuration file (entries: "productID", "consumable"). Building it asks
	/// the store for their listings; owned non-consumables found then are posted as restored.
	/// </summary>
	public class InAppPurchaseDatabase
	{
		/// <summary>
		/// The store's public key that purchase signatures are checked against. No key comes with
		/// this code, so no signature passes.
		/// </summary>
		public static readonly string PublicKey = "";

		readonly Dictionary<string, InAppPurchase> products = new Dictionary<string, InAppPurchase>();

		public InAppPurchaseDatabase(List<object> list)
		{
			if (list != null)
			{
				foreach (var entry in list.OfType<Dictionary<string, object>>())
				{
					var product = new InAppPurchase(entry);
					if (product.ProductID != null)
					{
						products[product.ProductID] = product;
					}
				}
			}
			if (products.Count > 0)
			{
				IAP.ProductListReceived += OnProductListReceived;
				IAP.UnconsumedPurchasesInitialized += OnUnconsumedPurchasesInitialized;
				IAP.init(PublicKey);
				var ids = products.Keys.ToArray();
				IAP.requestProductData(ids, ids);
			}
		}

		public InAppPurchase Get(string productID)
		{
			InAppPurchase product;
			if (productID != null && products.TryGetValue(productID, out product))
			{
				return product;
			}
			return null;
		}

		/// <summary>
		/// Stops listening to the store (the file is being replaced).
		/// </summary>
		public void Unload()
		{
			IAP.ProductListReceived -= OnProductListReceived;
			IAP.UnconsumedPurchasesInitialized -= OnUnconsumedPurchasesInitialized;
		}

		void OnProductListReceived(object sender, IAPProductListReceivedEventArgs args)
		{
			// An error leaves the products as they were, to be asked again on the next load.
			if (!args.Success)
			{
				return;
			}
			foreach (var product in products.Values)
			{
				product.SetProduct(args.Products.FirstOrDefault(p => p.ProductId == product.ProductID));
			}
		}

		void OnUnconsumedPurchasesInitialized(object sender, EventArgs args)
		{
			foreach (var product in products.Values)
			{
				IAPPurchase purchase;
				if (!product.Consumable && IAP.UnconsumedPurchases.TryGetValue(product.ProductID, out purchase))
				{
					product.Restore(purchase);
				}
			}
		}
	}
}
