// Stand-in for the Prime31 Google In-App Billing plug-in (GoogleIAB, GoogleIABManager, GooglePurchase,
// GoogleSkuInfo). There is no store on this machine: an inventory query answers that nothing is owned
// and lists the asked-for products without a price, and every purchase answers unpaid (billing
// unavailable). Only a test's own call to GoogleIABManager.DeliverPurchase makes a purchase event
// arrive; the game's signature check still judges it. A test may also set GoogleIAB.PaidForTests.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public class GooglePurchase
	{
		public string orderId;
		public string productId;
		public string developerPayload;
		public string type;
		public string purchaseToken;
		public string signature;
		public string originalJson;
	}

	public class GoogleSkuInfo
	{
		public string title;
		public string price;
		public string type;
		public string description;
		public string productId;
		public string priceCurrencyCode;
	}

	public static class GoogleIABManager
	{
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string, int> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		internal static void QueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
		{
			if (queryInventorySucceededEvent != null)
				queryInventorySucceededEvent(purchases, skus);
		}

		internal static void PurchaseFailed(string error, int response)
		{
			if (purchaseFailedEvent != null)
				purchaseFailedEvent(error, response);
		}

		internal static void ConsumeSucceeded(GooglePurchase purchase)
		{
			if (consumePurchaseSucceededEvent != null)
				consumePurchaseSucceededEvent(purchase);
		}

		internal static void ConsumeFailed(string error)
		{
			if (consumePurchaseFailedEvent != null)
				consumePurchaseFailedEvent(error);
		}

		/// <summary>
		/// For tests only: delivers a purchase as the store would after payment.
		/// </summary>
		public static void DeliverPurchase(GooglePurchase purchase)
		{
			if (purchaseSucceededEvent != null)
				purchaseSucceededEvent(purchase);
		}
	}

	public static class GoogleIAB
	{
		/// <summary>The store's response code for "billing unavailable".</summary>
		public const int BillingUnavailable = 3;

		public static string PublicKey { get; private set; }
		public static readonly List<string> PurchaseRequests = new List<string>();

		/// <summary>
		/// For tests only: a purchase is paid; its answer is lost, as happens on a device, and the
		/// store reports it as owned on the next inventory query, until it is consumed.
		/// </summary>
		public static bool PaidForTests;
		static readonly List<GooglePurchase> owned = new List<GooglePurchase>();

		public static void init(string publicKey)
		{
			PublicKey = publicKey;
		}

		/// <summary>
		/// Nothing is owned; each asked-for product is listed with its ID as title and no price
		/// ("Unavailable"), since no store says what it costs.
		/// </summary>
		public static void queryInventory(string[] skus)
		{
			var listed = new List<GoogleSkuInfo>();
			foreach (var sku in skus ?? new string[0])
			{
				listed.Add(new GoogleSkuInfo { productId = sku, title = sku, description = "", price = "Unavailable", priceCurrencyCode = "", type = "inapp" });
			}
			GoogleIABManager.QueryInventorySucceeded(new List<GooglePurchase>(owned), listed);
		}

		public static void purchaseProduct(string sku, string developerPayload)
		{
			PurchaseRequests.Add(sku);
			if (PaidForTests)
			{
				owned.Add(new GooglePurchase { productId = sku, orderId = "test." + PurchaseRequests.Count, developerPayload = developerPayload });
				return;
			}
			GoogleIABManager.PurchaseFailed("Billing service unavailable on device. (response: 3:Billing Unavailable)", BillingUnavailable);
		}

		public static void consumeProduct(string sku)
		{
			var purchase = owned.Find(p => p.productId == sku);
			if (purchase != null)
			{
				owned.Remove(purchase);
				GoogleIABManager.ConsumeSucceeded(purchase);
				return;
			}
			GoogleIABManager.ConsumeFailed("Item not owned: " + sku);
		}
	}
}
