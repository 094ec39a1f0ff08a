// The engine stand-in: Unity Analytics. Nothing is sent; what the code reports is recorded for the
// host and tests to read.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok }

	public static class Analytics
	{
		/// <summary>Custom events in the order reported: (name, parameters).</summary>
		public static readonly List<KeyValuePair<string, IDictionary<string, object>>> CustomEvents = new List<KeyValuePair<string, IDictionary<string, object>>>();
		/// <summary>Transactions in the order reported: product id, amount and currency.</summary>
		public static readonly List<string> Transactions = new List<string>();
		public static string UserId { get; private set; }

		public static AnalyticsResult SetUserId(string userId)
		{
			UserId = userId;
			return AnalyticsResult.Ok;
		}

		public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
		{
			lock (Transactions)
				Transactions.Add(productId + " " + amount.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + currency);
			return AnalyticsResult.Ok;
		}

		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			lock (CustomEvents)
				CustomEvents.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, eventData));
			return AnalyticsResult.Ok;
		}
	}
}
