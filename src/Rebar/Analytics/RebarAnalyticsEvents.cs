/*
 * Fans game events such as ad requests, fills, displays and clicks, currency flows, purchases,
 * referrers and promo codes out to analytics and quest counters. Most public methods build an
 * EventParameters, with an AnalyticsTarget flag choosing which back ends receive it, and hand it
 * to AnalyticsManager.LogEvent. Some also raise quest events through QuestsManager.IncrementEvent,
 * either via the config-driven name map loaded in the static constructor or via each currency
 * type's configuration. Tapjoy offerwall callbacks and StartIncentivizedAd record a pending source
 * per currency type, which CurrencyFromAds later consumes.
 */
using Rebar.Sauron;
using Rebar.Util;
using Rebar.Config;
using Rebar.Saving;
using System;
using System.Collections.Generic;
using TapjoyUnity;

namespace Rebar.Analytics
{
	public static class RebarAnalyticsEvents
	{
		/// <summary>
		/// Maps local ad event names such as "Banner Ad Clicked" to the quest event names sent by
		/// SendGoogleConsoleEvent; built once from the "Analytics" config section and left empty
		/// when "GoogleConsoleEvents" is absent.
		/// </summary>
		private static Dictionary<string, string> GoogleConsoleEvents;

		static RebarAnalyticsEvents()
		{
			// Hooked up before any other member runs, so offerwall opens and closes are tracked as
			// soon as the class is first touched.
			TJPlacement.OnContentShow += TapjoyViewOpened;
			TJPlacement.OnContentDismiss += TapjoyViewClosed;

			var analyticsConfig = StaticConfigurationFile.StaticConfig.Get<Dictionary<string, object>, string, object>("Analytics", null);
			var googleConsoleEvents = analyticsConfig.Get<Dictionary<string, object>, string, object>("GoogleConsoleEvents", null);
			
			GoogleConsoleEvents = new Dictionary<string, string>();

			if (googleConsoleEvents != null)
			{
				foreach (var pair in googleConsoleEvents)
				{
					// Config values are untyped objects, so each one is converted to a string here
					// to make later lookups simple string-to-string reads.
					GoogleConsoleEvents[pair.Key] = pair.Value.ToStringInvariant();
				}
			}
		}

		public static string ProductionOrTest()
		{
			// Used as the label on most Google-style events, so test-device traffic can be told
			// apart from real users.
			return TestDevice.IsTestDevice() ? "Test" : "Production";
		}

		public static void SetReferrer(string formattedReferrer, string referrer)
		{
			AnalyticsManager.LogEvent(EventParameters.ToFacebook("Set Referrer", "value", formattedReferrer));
			// The full referrer event is only sent when there is text; an empty referrer still
			// produces the formatted "Set Referrer" event above.
			if (referrer.Length > 0)
			{
				AnalyticsManager.LogEvent(EventParameters.ToFacebook("Set Full Referrer", "value", referrer));
			}
		}

		public static void InAppPurchaseStarted(string productID)
		{
			// A null amount means the event carries only action (product ID) and label
			// (Production/Test); see CreateGoogleLikeEventParameters.
			AnalyticsManager.LogEvent(CreateGoogleLikeEventParameters(AnalyticsTarget.GoogleFacebook, "In App Purchase Started", productID, ProductionOrTest(), null));
		}

		public static void InAppPurchaseCompleted(IAPPurchase purchase, IAPProduct product)
		{
			AnalyticsManager.LogTransaction(purchase, product);
		}

		public static void AdRequested(string typeName)
		{
			AnalyticsManager.LogEvent(EventParameters.ToGoogle("Ad Requested", typeName, ProductionOrTest(), 1));
		}

		public static void AdRequestFailed(string typeName, string errorMessage)
		{
			// Failures reuse the "Ad Requested" Google event with value -1 instead of 1, so
			// request and failure counts share one event name; the Facebook event carries the
			// error text.
			AnalyticsManager.LogEvent(EventParameters.ToGoogle("Ad Requested", typeName, ProductionOrTest(), -1));
			AnalyticsManager.LogEvent(EventParameters.ToFacebook("Ad Misc Fail - " + typeName, "error", errorMessage));
		}

		public static void AdRequestError(string typeName, string errorMessage)
		{
			AnalyticsManager.LogEvent(EventParameters.ToFacebook("Ad Addl Error - " + typeName, "error", errorMessage));
		}

		public static void AdFilled(string typeName)
		{
			AnalyticsManager.LogEvent(EventParameters.ToGoogle("Ad Filled", typeName, ProductionOrTest(), 1));
		}

		public static void AdNotFilled(string typeName, string errorMessage)
		{
			AnalyticsManager.LogEvent(EventParameters.ToGoogle("Ad Not Filled", typeName, ProductionOrTest(), 1));
			AnalyticsManager.LogEvent(EventParameters.ToFacebook("Ad Not Filled - " + typeName, "error", errorMessage));
		}

		/// <summary>
		/// Shared by clicks and fill-rate logging; it sends an optional Google event, one
		/// Unity/Facebook event with ad details, and a quest event chosen by category.
		/// </summary>
		static void LogAdInteraction(string interactionType, AdPoint adPoint, string typeName, AnalyticsAdCategory category, bool includeGoogle = true)
		{
			string eventName = "Ad " + interactionType;

			EventParameters parameters = new EventParameters(AnalyticsTarget.UnityFacebook, eventName);
			// Classifies by the ad point's runtime type; any point that is neither a banner nor an
			// interstitial is reported as "Custom".
			parameters.Add("adDisplayType", (adPoint is BannerAdPoint) ? "Banner" : ((adPoint is InterstitialAdPoint) ? "Interstitial" : "Custom"));
			parameters.Add("adPointName", adPoint.AdPointName);
			parameters.Add("adTypeName", typeName);
			int adContentID = adPoint.AdContentID;
			// The content ID is only attached when positive, so zero or negative IDs are treated
			// as "no content".
			if (adContentID > 0)
			{
				parameters.Add("adContentID", adContentID);
			}
			string adContentName = adPoint.AdContentName;
			if (!string.IsNullOrEmpty(adContentName))
			{
				// This runs after "adTypeName" was added, so only the Google label gets the
				// content suffix: typeName "Video" with content "Promo" gives Google label
				// "Video:Promo" while the Unity/Facebook parameter stays "Video".
				typeName = typeName + ":" + adContentName;
			}

			// log google event if desired
			if (includeGoogle)
			{
				AnalyticsManager.LogEvent(EventParameters.ToGoogle(eventName, adPoint.AdPointName, typeName, 1));
			}

			// log facebook + unity event
			AnalyticsManager.LogEvent(parameters);

			// send google console events
			switch (category)
			{
				// The quest key is the category plus the interaction, e.g. Interstitial and
				// "Clicked" look up "Interstitial Ad Clicked"; a category not listed here sends no
				// quest event.
				case AnalyticsAdCategory.Banner:
					SendGoogleConsoleEvent("Banner Ad " + interactionType);
					break;
				case AnalyticsAdCategory.Interstitial:
					SendGoogleConsoleEvent("Interstitial Ad " + interactionType);
					break;
				case AnalyticsAdCategory.Incentivized:
					SendGoogleConsoleEvent("Incentivized Ad " + interactionType);
					break;
				case AnalyticsAdCategory.Promotional:
					SendGoogleConsoleEvent("Promotional Ad " + interactionType);
					break;
			}
		}

		/// <summary>
		/// Sends its own Google fill-rate event ("Ad Displayed2" or "Ad Not Displayed", with the
		/// category as action and the point name as label), then calls LogAdInteraction with
		/// includeGoogle false so the generic Google event is not sent twice.
		/// </summary>
		static void LogFillRate(AdPoint adPoint, string typeName, AnalyticsAdCategory category, bool success)
		{
			AnalyticsManager.LogEvent(EventParameters.ToGoogle("Ad " + (success ? "Displayed2" : "Not Displayed"), category.ToString(), adPoint.AdPointName, 1));

			LogAdInteraction(success ? "Displayed" : "Not Displayed", adPoint, typeName, category, false);
		}

		public static void AdDisplayed(AdPoint adPoint, string typeName, AnalyticsAdCategory category)
		{
			LogFillRate(adPoint, typeName, category, true);
		}

		public static void AdNotDisplayed(AdPoint adPoint, string typeName, AnalyticsAdCategory category)
		{
			LogFillRate(adPoint, typeName, category, false);
		}

		public static void AdClicked(AdPoint adPoint, string typeName, AnalyticsAdCategory category)
		{
			LogAdInteraction("Clicked", adPoint, typeName, category);
		}

		/// <summary>
		/// Adds gained currency to a quest counter whose name is looked up by the source enum's
		/// integer value in the currency's SourceEvents array.
		/// </summary>
		static void TrackCurrencyGainedInGoogleConsole(CurrencyType type, Currency.CurrencySourceType source, int amount)
		{
			// Zero or negative gains never touch quest counters.
			if (amount <= 0)
				return;

			var configuration = type.GetConfiguration();
			// The length check skips sources past the end of the array; an empty entry also means
			// "no quest event" for that source.
			if (configuration.SourceEvents != null && configuration.SourceEvents.Length > (int)source)
			{
				string name = configuration.SourceEvents[(int)source];
				if (!string.IsNullOrEmpty(name))
				{
					QuestsManager.IncrementEvent(name, amount);
				}
			}
		}

		/// <summary>
		/// Records where the next ad reward for this currency came from; a later call for the same
		/// type overwrites the earlier source.
		/// </summary>
		public static void StartIncentivizedAd(CurrencyType type, string source)
		{
			if (ActiveIncentivizedAdSource == null)
			{
				ActiveIncentivizedAdSource = new Dictionary<CurrencyType, string>();
			}

			ActiveIncentivizedAdSource[type] = source;
		}

		/// <summary>
		/// Pending incentivized-ad source per currency type, created lazily; each entry is read and
		/// removed by CurrencyFromAds.
		/// </summary>
		static Dictionary<CurrencyType, string> ActiveIncentivizedAdSource;

		public static void CurrencyFromAds(CurrencyType type, int amount)
		{
			string source;
			// The stored source is used once and removed, so a second reward without a new
			// StartIncentivizedAd is labelled "Unknown".
			if (ActiveIncentivizedAdSource != null && ActiveIncentivizedAdSource.ContainsKey(type))
			{
				source = ActiveIncentivizedAdSource[type];
				ActiveIncentivizedAdSource.Remove(type);
			}
			else
			{
				source = "Unknown";
			}


			AnalyticsManager.LogEvent(CreateGoogleLikeEventParameters(AnalyticsTarget.All, type + " Currency from Ads", source, ProductionOrTest(), amount));
			// Rewards from ads are always counted under the EarnedFromTapjoy source slot,
			// whichever ad produced them.
			TrackCurrencyGainedInGoogleConsole(type, Currency.CurrencySourceType.EarnedFromTapjoy, amount);
		}

		public static void CurrencyGained(CurrencyType type, string source, Currency.CurrencySourceType sourceType, int amount)
		{
			string sourceTypeText;
			// Only these four source types are reported; any other value returns before both the
			// analytics event and the quest tracking.
			switch (sourceType)
			{
				case Currency.CurrencySourceType.EarnedFromPromoCode:
					sourceTypeText = " Currency from Promo";
					break;
				case Currency.CurrencySourceType.EarnedInGame:
					sourceTypeText = " Currency Earned";
					break;
				case Currency.CurrencySourceType.Purchased:
					sourceTypeText = " Currency Purchased";
					break;
				case Currency.CurrencySourceType.Withdrawn:
					sourceTypeText = " Currency from Trust";
					break;
				default:
					return;
			}
			// The event name joins the currency enum's text with the suffix, e.g. type Gems with
			// EarnedInGame gives "Gems Currency Earned".
			AnalyticsManager.LogEvent(CreateGoogleLikeEventParameters(AnalyticsTarget.All, type + sourceTypeText, source, ProductionOrTest(), amount));

			TrackCurrencyGainedInGoogleConsole(type, sourceType, amount);
		}

		public static void CurrencySpent(CurrencyType type, string source, int amount)
		{
			// The analytics event is always sent, but the quest counter below only moves for
			// positive amounts and when the currency configures a SpentEvent.
			AnalyticsManager.LogEvent(CreateGoogleLikeEventParameters(AnalyticsTarget.All, type + " Currency Spent", source, ProductionOrTest(), amount));

			if (amount > 0)
			{
				var config = type.GetConfiguration();
				if (!String.IsNullOrEmpty(config.SpentEvent))
				{
					QuestsManager.IncrementEvent(config.SpentEvent, amount);
				}
			}
		}

		/// <summary>
		/// Builds the extra-parameter dictionary from the positional values, leaving out an empty
		/// action or label and a null amount, while still passing all of them positionally as well.
		/// </summary>
		static EventParameters CreateGoogleLikeEventParameters(AnalyticsTarget target, string eventName, string action, string label, long? amount)
		{
			var parameters = new Dictionary<string, object>();
			if (!string.IsNullOrEmpty(action))
			{
				parameters["action"] = action;
			}
			if (!string.IsNullOrEmpty(label))
			{
				parameters["label"] = label;
			}
			if (amount != null)
			{
				parameters["amount"] = amount.Value;
			}

			return new EventParameters(target, eventName, action, label, amount, parameters);
		}

		/// <summary>
		/// Returns the first currency type whose configuration has Tapjoy set, in the order
		/// EnumUtil yields them, or null when none do.
		/// </summary>
		static CurrencyType? GetTapjoyCurrency()
		{
			foreach (var ct in EnumUtil.GetValues<CurrencyType>(true))
			{
				if (ct.GetConfiguration().Tapjoy)
				{
					return ct;
				}
			}
			return null;
		}

		static void TapjoyViewOpened(TJPlacement placement)
		{
			// Only the placement named "Offerwall" is tracked; other Tapjoy placements are
			// ignored.
			if (placement.GetName().Equals("Offerwall"))
			{
				var ct = GetTapjoyCurrency();
				// Without a Tapjoy currency neither the source nor the "Offerwall Opened" event is
				// recorded.
				if (ct != null)
				{
					// Marks "offerwall" as the pending source so currency credited afterwards
					// through CurrencyFromAds is attributed to it.
					StartIncentivizedAd(ct.Value, "offerwall");
					AnalyticsManager.LogEvent(new EventParameters(AnalyticsTarget.UnityFacebook, "Offerwall Opened"));
				}
			}
		}

		static void TapjoyViewClosed(TJPlacement placement)
		{
			if (placement.GetName().Equals("Offerwall"))
			{
				AnalyticsManager.LogEvent(new EventParameters(AnalyticsTarget.UnityFacebook, "Offerwall Closed"));
			}
		}

		public static void StoreItemPurchased(StoreItem storeItem, int quantity = 1)
		{
			var parameters = new Dictionary<string, object>();
			parameters["storeItemID"] = storeItem;
			// Currency name and price are only included for items bought with virtual currency.
			if (storeItem.VirtualCurrency != null)
			{
				parameters["currency"] = storeItem.VirtualCurrency.Value.ToString();
				parameters["price"] = storeItem.Price;
			}

			EventParameters eventParameters = new EventParameters(AnalyticsTarget.All, "Store Item Purchased");
			eventParameters.Action = storeItem.ID;
			eventParameters.Label = ProductionOrTest();
			// Quantity goes into Amount, so one event can stand for several units of the same
			// item.
			eventParameters.Amount = quantity;
			eventParameters.Parameters = parameters;

			AnalyticsManager.LogEvent(eventParameters);
		}

		public static void PromoCodeRedeemed(TransactionData tx, string category)
		{
			EventParameters eventParameters = new EventParameters(AnalyticsTarget.GoogleFacebook, "Code Redeemed");
			eventParameters.Action = category;
			// The redeemed code is sent twice, as the label and as the "code" parameter.
			eventParameters.Label = tx.Identifier;
			eventParameters.Amount = 1;
			eventParameters.Parameters = new Dictionary<string, object>
				                             {
				                             	{"code", tx.Identifier},
				                             	{"category", category}
				                             };

			AnalyticsManager.LogEvent(eventParameters);
		}

		public static void SendGoogleConsoleEvent(string eventName, int amount = 1)
		{
			// Looks up the quest name with an empty fallback, so event names missing from the
			// config map do nothing.
			var quest = GoogleConsoleEvents.Get(eventName, string.Empty);

			if (!string.IsNullOrEmpty(quest))
			{
				QuestsManager.IncrementEvent(quest, amount);
			}
		}
	}
}
