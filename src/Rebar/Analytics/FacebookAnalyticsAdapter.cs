/*
 * Purchases are logged with the product's parsed price and currency code, and the purchase's
 * product ID as the content ID. GetState always reports Running.
 */
using System.Collections.Generic;
using Facebook.Unity;

namespace Rebar.Analytics
{
    /// <summary>
    /// Sends to Facebook app events only the events whose target includes the Facebook flag, with
    /// items given by their IDs.
    /// </summary>
    public class FacebookAnalyticsAdapter : IAnalytics
    {
        public void LogTransaction(IAPPurchase purchase, IAPProduct product)
        {
            var parameters = new Dictionary<string, object> { { "fb_content_id", purchase.ProductID } };
            FB.LogPurchase((float)product.ParsedPrice, product.CurrencyCode, parameters);
        }

        public void LogEvent(EventParameters parameters)
        {
            // The mask test also lets through a target that combines Facebook with other services.
            if ((parameters.Target & AnalyticsTarget.Facebook) == AnalyticsTarget.Facebook)
            {
                // With no Amount, the value to sum stays null. A long amount is turned into a
                // float, so very large amounts lose precision.
                float? valueToSum = null;
                if (parameters.Amount != null)
                {
                    valueToSum = parameters.Amount.Value;
                }
                FB.LogAppEvent(parameters.EventName, valueToSum, parameters.GetFormattedParameters(e => (object) e.ID));
            }
        }

        public AnalyticsState GetState()
        {
            return AnalyticsState.Running;
        }
    }
}
