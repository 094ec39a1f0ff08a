/*
 * Copies native Google Play billing product and purchase records from Prime31 into plain objects.
 * Each constructor takes its values once, and outside code can only read them. ParsedPrice parses
 * the price string again each time it is read.
 */
using System.Globalization;
using Prime31;

namespace Rebar
{
    public class IAPProduct
    {
        public IAPProduct(GoogleSkuInfo prod)
        {
            ProductId = prod.productId;
            Title = prod.title;
            Price = prod.price;
            // FormattedPrice and Price both hold the SKU's price string unchanged.
            FormattedPrice = prod.price;
            Description = prod.description;
            CurrencyCode = prod.priceCurrencyCode;
        }

        public string ProductId { get; private set; }
        public string Title { get; private set; }
        public string Price { get; private set; }
        public string FormattedPrice { get; private set; }
        public string Description { get; private set; }
        public string CurrencyCode { get; private set; }
        public decimal ParsedPrice
        {
            get
            {
                decimal price;
                // TryParse leaves price at 0 on failure, so null or unreadable text yields 0.
                // "1.99" yields 1.99, but "$1.99" yields 0 because the invariant culture's
                // currency symbol is not $.
                decimal.TryParse(Price, NumberStyles.Any, CultureInfo.InvariantCulture, out price);
                return price;
            }
        }

        public override string ToString()
        {
            return string.Format("[IAPProduct[: productId: {0}, title: {1}, price: {2}, description: {3}, priceCurrencyCode: {4}]", ProductId, Title, Price, Description, CurrencyCode);
        }
    }

    public class IAPPurchase
    {
        /// <summary>
        /// Built this way, GoogleOriginalJSON and GoogleSignature stay null.
        /// </summary>
        public IAPPurchase(string productID, string purchaseID, string receipt, string payload)
        {
            ProductID = productID;
            PurchaseID = purchaseID;
            Receipt = receipt;
            Payload = payload;
        }

        /// <summary>
        /// The order id becomes PurchaseID and the purchase token becomes Receipt. The original
        /// JSON and signature are kept so SignatureVerificator can check them.
        /// </summary>
        public IAPPurchase(GooglePurchase nativePurchase)
        {
            ProductID = nativePurchase.productId;
            PurchaseID = nativePurchase.orderId;
            Receipt = nativePurchase.purchaseToken;
            Payload = nativePurchase.developerPayload;
            GoogleOriginalJSON = nativePurchase.originalJson;
            GoogleSignature = nativePurchase.signature;
        }

        public string ProductID { get; private set; }
        public string PurchaseID { get; private set; }
        public string Receipt { get; private set; }
        public string Payload { get; private set; }
        public string GoogleOriginalJSON { get; private set; }
        public string GoogleSignature { get; private set; }

        public override string ToString()
        {
            return string.Format("[IAPPurchase: ProductID={0}, PurchaseID={1}, Receipt={2}, Payload={3}]", ProductID, PurchaseID, Receipt, Payload);
        }
    }
}
