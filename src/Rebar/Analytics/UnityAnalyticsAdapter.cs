/*
 * Forwards analytics calls to Unity Analytics: the constructor sets the user ID, transactions go
 * straight through, and custom events are sent only when their target flags include Unity.
 */
using Rebar.Sauron;
using Rebar.Config;
using Rebar.Util;

namespace Rebar.Analytics
{
	public class UnityAnalyticsAdapter : IAnalytics
	{
		public UnityAnalyticsAdapter()
		{
			if (RequestParameters.Instance.UserID != 0)
			{
				// A nonzero user ID is preferred; otherwise the device's Android ID is used, with
				// a prefix telling the two kinds apart.
				UnityEngine.Analytics.Analytics.SetUserId("userID:" + RequestParameters.Instance.UserID);
			}
			else
			{
				UnityEngine.Analytics.Analytics.SetUserId("androidID:" + DeviceUID.GetAndroidID());
			}		
		}

		public void LogTransaction(IAPPurchase purchase, IAPProduct product)
		{
			UnityEngine.Analytics.Analytics.Transaction(purchase.ProductID, product.ParsedPrice, product.CurrencyCode, purchase.GoogleOriginalJSON, purchase.GoogleSignature);
		}

		public void LogEvent(EventParameters parameters)
		{
			// Target is a flag set, so events aimed at several back ends, such as UnityFacebook or
			// All, pass this check.
			if ((parameters.Target & AnalyticsTarget.Unity) == AnalyticsTarget.Unity)
			{
				UnityEngine.Analytics.Analytics.CustomEvent(parameters.EventName,
				                      parameters.GetFormattedParameters(e => (object) e.NumericID));
			}
		}

		public AnalyticsState GetState()
		{
			return AnalyticsState.Running;
		}
	}
}
