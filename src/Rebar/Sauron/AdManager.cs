using System;
using UnityEngine;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Security.Cryptography;
using Rebar.Util;
using Rebar.Analytics;

namespace Rebar.Sauron
{
	/// <summary>
	/// Singleton: the constructor sets Instance, and Initialize is the only way to create one.
	/// </summary>
	public class AdManager
	{
		public static AdManager Instance { get; private set; }

		internal static void Initialize()
		{
			new AdManager();
		}

		// ----

		public const string RatedChangedNotification = "AdManagerRatedChangedNotification";

		private const string LastRatedVersionKey = "lastRatedVersion";
		private bool rated = false;

		/// <summary>
		/// OnlyOne adapters share a single instance, cached under the empty string, across all ad
		/// points. OnePerAdPoint adapters are cached under each ad point's name.
		/// </summary>
		private enum CreationRule {
			OnlyOne,
			OnePerAdPoint
		}

		/// <summary>
		/// Any type not listed here uses OnlyOne.
		/// </summary>
		private Dictionary<string, CreationRule> creationRules =
			new Dictionary<string, CreationRule> { // AdAdapter name, CreationRule
				{ "AdMobInterstitial",      CreationRule.OnePerAdPoint },
				{ "TapjoyInterstitial",     CreationRule.OnePerAdPoint }
		};

		private Dictionary<string, Dictionary<string, AdAdapter>> loadedAdapters;

		private Dictionary<string, InterstitialAdPoint> interstitialPoints;
		private Dictionary<string, BannerAdPoint> bannerPoints;

		private float zerothInterstitialDisplayedTime;
		private float lastInterstitialDisplayedTime;

		private AdManager ()
		{
			Instance = this;
			loadedAdapters = new Dictionary<string, Dictionary<string, AdAdapter>>();

			interstitialPoints = new Dictionary<string, InterstitialAdPoint>();
			bannerPoints = new Dictionary<string, BannerAdPoint>();

			// Seeds interstitial pacing, so the first interstitial waits a full timeout measured
			// from construction rather than from time zero.
			zerothInterstitialDisplayedTime = Time.time;

			Aragog.Instance.OnResume += () => HandleOnApplicationPauseEvent(false);
			Aragog.Instance.OnPause += () => HandleOnApplicationPauseEvent(true);

			NotificationCenter.DefaultCenter.AddObserver(AppConfigRefreshed, "ConfigurationLoadedNotification", null, false);

			// load "survival" ads - chartboost allows us to choose its load timing s.t.
			// it preloads all ad content on our behalf
			var cachedConfig = Sauron.Instance.GetConfig(false);
			// ForceLoadAdapter reads the config without a null check, so it runs only when a
			// cached config exists. Its exceptions are swallowed so a malformed config cannot stop
			// construction.
			if (cachedConfig != null)
			{
				try
				{
					ForceLoadAdapter("Chartboost");
				}
				catch (Exception)
				{
				}
			}
		}

		// the first implicitly preloaded adapter based on the fallback config
		private void ForceLoadAdapter(string type)
		{
			var config = Sauron.Instance.GetConfig(false);
			var emptyDict = new Dictionary<string, object>();
			var adPoints = config.Get("adPoints", emptyDict);

			// try each adPoint (could be cached per app version as well)
			foreach (var adPointName in adPoints.Keys)
			{
				var adPointInfo = adPoints.Get(adPointName, emptyDict);
				// Stops at the first ad point whose configs list the type. Chartboost uses the
				// OnlyOne rule, so that one instance serves every ad point.
				if (ForceLoadAdapter(type, adPointInfo, emptyDict))
				{
					break;
				}
			}
		}

		// return whether the adapter was found
		private bool ForceLoadAdapter(string type, Dictionary<string, object> adPointInfo, Dictionary<string, object> emptyDict)
		{
			var configs = adPointInfo.Get("configs", emptyDict);
			// try each adapter (fb, applovin, chartboost, etc.)
			foreach (var configIndex in configs.Keys)
			{
				var config = configs.Get(configIndex, emptyDict);
				if (config.Get("type", string.Empty).Equals(type))
				{
					// A null ad point is only valid for OnlyOne types; OnePerAdPoint types read
					// adPoint.AdPointName.
					GetAdapter(null, type, config);
					return true;
				}
			}
			return false;
		}

		private CreationRule GetCreationRule(string type)
		{
			CreationRule rule;
			if (creationRules.TryGetValue(type, out rule))
			{
				return rule;
			}
			// default is OnlyOne
			return CreationRule.OnlyOne;
		}

		// may be null
		internal AdAdapter GetAdapter(AdPoint adPoint, string type, Dictionary<string, object> config)
		{
			// get this adapter's adPoint-unique cache (any adapter may be either unique or not,
			// but implementations are expected not to depend on that rule for any correctness)

			CreationRule rule = GetCreationRule(type);

			Dictionary<string, AdAdapter> cache;
			// A new per-type cache is stored only once an adapter is created, so an unknown type
			// leaves no empty entry.
			if (!loadedAdapters.TryGetValue(type, out cache))
			{
				cache = new Dictionary<string, AdAdapter>();
			}

			// if this is a unique adapter, find an existing instance of it to reuse

			AdAdapter adapter = null;
			switch (rule)
			{
			case CreationRule.OnlyOne:
				cache.TryGetValue(String.Empty, out adapter);
				break;
			case CreationRule.OnePerAdPoint:
				cache.TryGetValue(adPoint.AdPointName, out adapter);
				break;
			}

			// if not, create it

			if (adapter == null)
			{
				// An unrecognised type leaves adapter null, which is returned uncached.
				if (type.Equals("Vungle"))
				{
					adapter = new VungleInterstitialAdapter(config);
				}
				else if (type.Equals("Chartboost"))
				{
					adapter = new ChartboostInterstitialAdapter(config);
				}
				else if (type.Equals("TapjoyInterstitial"))
				{
					adapter = new TapjoyInterstitialAdapter(config);
				}
				else if (type.Equals("AmazonInterstitial"))
				{
					adapter = new AmazonInterstitialAdapter(config);
				}
				else if (type.Equals("InMobiInterstitial"))
				{
					adapter = new InMobiInterstitialAdapter(config);
				}
				else if (type.Equals("AdMob")) 
				{
					adapter = new AdMobBannerAdapter(config);
				}
				else if (type.Equals("AdMobInterstitial")) 
				{
					adapter = new AdMobInterstitialAdapter(config);
				}
				else if (type.Equals("iAd")) 
				{
					adapter = new iAdBannerAdapter(config);
				}
				else if (type.Equals("ConcreteAdInterstitial"))
				{
					adapter = new ConcreteInterstitialAdapter(config, adPoint);
				}
				else if (type.Equals("ConcreteAd"))
				{
					adapter = new ConcreteBannerAdapter(config, adPoint);
				}
				else if (type.Equals("Unity"))
				{
					adapter = new UnityInterstitialAdapter(config);
				}

				// finish caching the new adapter
				if (adapter != null)
				{
					// cache it if possible
					switch (rule)
					{
					case CreationRule.OnlyOne:
						cache.Put(String.Empty, adapter);
						break;
					case CreationRule.OnePerAdPoint:
						cache.Put(adPoint.AdPointName, adapter);
						break;
					}
					loadedAdapters.Put(type, cache);
				}
			}

			// either the reused adapter or the new adapter
			return adapter;
		}

		void AppConfigRefreshed (Notification note)
		{
			foreach (AdPoint bannerPoint in bannerPoints.Values) {
				bannerPoint.AppConfigRefreshed();
			}

			foreach (AdPoint interstitialPoint in interstitialPoints.Values) {
				interstitialPoint.AppConfigRefreshed();
			}
		}

		private void HandleOnApplicationPauseEvent(bool paused)
		{
			foreach (AdPoint bannerPoint in bannerPoints.Values) {
				bannerPoint.HandleOnApplicationPauseEvent(paused);
			}

			foreach (AdPoint interstitialPoint in interstitialPoints.Values) {
				interstitialPoint.HandleOnApplicationPauseEvent(paused);
			}
		}

		/// <summary>
		/// The size is used only when the ad point is first created; later calls with a different
		/// size get the existing ad point.
		/// </summary>
		public BannerAdPoint GetBannerAdPoint(string adPointName, int maxBannerWidth, int maxBannerHeight)
		{
			BannerAdPoint adPoint = bannerPoints.Get(adPointName);
			if (adPoint == null) {
				// Uses the current width and height to always create a new set of banner ad units
				adPoint = new BannerAdPoint(adPointName, maxBannerWidth, maxBannerHeight);
				bannerPoints.Put(adPointName, adPoint);
			}
			return adPoint;
		}

		public void EnsureInterstitialLoading(string adPointName)
		{
			GetOrCreateInterstitialAdPoint(adPointName, false);
		}

		public bool IsInterstitialReady(string adPointName)
		{
			InterstitialAdPoint adPoint = interstitialPoints.Get (adPointName);
			return adPoint != null && adPoint.IsInterstitialAdReady();
		}

		public void ShowInterstitial(string adPointName, System.Action runWhenDone, bool forceDisplay, bool skipTimer = false)
		{
			// can we show it?
			if (!forceDisplay && !ShouldShowAds()) {
				// no; callback
				if (runWhenDone != null) {
					ThreadingUtil.Instance.RunOnUnityMainThread (runWhenDone, 0.0f);
				}
				return;
			}

			// what's the next time we'll try to refresh?
			int refreshInterlude;
			{
				InterstitialAdPoint adPoint = GetOrCreateInterstitialAdPoint (adPointName, false);
				Dictionary<string, object> configForAdPoint = GetConfigForAdPoint (adPointName);
				int timeout = GetInterstitialAdTimeout (configForAdPoint);
				float now = Time.time;
				// Before the first timed show the construction time wins; after it, the zeroth
				// time is 0, so the last show time wins. Example: construction at 5 s and a
				// timeout of 60 blocks a show at 50 s (45 < 60) and allows one at 70 s (65 > 60).
				float lastDisplayed = Math.Max (lastInterstitialDisplayedTime, zerothInterstitialDisplayedTime);
				float interlude = now - lastDisplayed;
				// show it if we're told to skip the timer, or if we are above the minimum
				// time since last show
				if (skipTimer || interlude > timeout) {
					// is an ad available for us?
					if (adPoint.IsInterstitialAdReady ()) {
						// yes; show it, the caller's callback is run when it's done
						adPoint.ShowInterstitialAd (runWhenDone);

						// remember the time, unless we skip the timer (that isn't intended
						// to trigger ad refresh programmatically)
						if (!skipTimer) {
							// Shows with skipTimer leave pacing untouched, so they do not delay
							// the next timed interstitial.
							zerothInterstitialDisplayedTime = 0f;
							lastInterstitialDisplayedTime = now;
						}

						// note - this refresh needs to happen after the above ShowInterstitialAd call
						// otherwise the ad invalidity will result in the Incentivized.cs onReward
						// callback not functioning correctly

						// load the ad for next display a bit before the boundary-limited time
						refreshInterlude = GetInterstitialAdTimeout (configForAdPoint);
						ThreadingUtil.Instance.RunOnUnityMainThread (() => {
							adPoint.RequestInterstitialAd ();
						}, Math.Max (refreshInterlude - 60, 10));	// min 10s because if it's 0 it's an obo; negative would panic
						return;
					}
				}
			}

			// display was not allowed, so triggers its fail callback immediately
			if (runWhenDone != null) {
				ThreadingUtil.Instance.RunOnUnityMainThread(runWhenDone, 0.0f);// immediate, but after we're out
			}
		}

		public void EnsureIncentivizedInterstitialLoading(string adPointName)
		{
			// use getOrCreateInterstitialAdPoint so we always return the same instance
			// for each adPoint - the user doesn't have to keep one; all they need the
			// adPointName for is ensuring loading and then loading and displaying
			GetOrCreateInterstitialAdPoint(adPointName, true);
		}

		public InterstitialAdPointStatus GetAdPointStatus(string adPointName)
		{
			InterstitialAdPoint adPoint = interstitialPoints.Get(adPointName);
			if (adPoint == null)
			{
				return null;
			}
			return adPoint.GetStatus();
		}

		private InterstitialAdPoint GetOrCreateInterstitialAdPoint(string adPointName, bool incentivized)
		{
			InterstitialAdPoint adPoint = interstitialPoints.Get(adPointName);
			if (adPoint == null)
			{
				adPoint = new InterstitialAdPoint(adPointName, incentivized);
				interstitialPoints.Put(adPointName, adPoint);
			}
			// An ad point name stays incentivized or non-incentivized from its first use; using it
			// the other way throws.
			if (adPoint.Incentivized != incentivized)
			{
				throw new InvalidOperationException("Ad point " + adPointName + " earlier initialized as " + (incentivized ? "a non-" : "an ") + "incentivized ad point is being used as " + (!incentivized ? "a non-" : "an ") + "incentivized ad point. This is not supported or allowed.");
			}
			// Every lookup through here asks the ad point to request an ad, including lookups from
			// the show and receive paths.
			adPoint.RequestInterstitialAd();
			return adPoint;
		}


		// ----

		private bool ShouldShowAds()
		{
			return true;
		}

		private int GetLastBuildNumber()
		{
			return 725;
		}

		// ----

		private Dictionary<string, object> GetConfigForAdPoint(string adPointName)
		{
			var config = Sauron.Instance.GetConfig(false);
			if (config == null) return null;
			return config.GetChildDictionary(new string[]{"adPoints", adPointName, "app"});
		}

		// find the timeout that applies to this ad point's interstitial ads
		// config: the ad point's config dict
		private int GetInterstitialAdTimeout(Dictionary<string, object> configForAdPoint)
		{
			// -1 means not configured. Any value below 1 falls back to 60.
			int timeInterval = -1;
			// top level config
			Dictionary<string, object> config = Sauron.Instance.GetConfig(false);
			if (config != null)
			{
				config = config.GetChildDictionary(new string[]{"app", "adInfo"});
			}
			if (config == null) {
				// ad point config
				config = configForAdPoint;
			} else {
				// merge the two for %override resolution
				config = config.MergeDictionary(configForAdPoint);
			}

			// the config's desired value fetched
			if (config != null) {
				// lastInterstitialDisplayedTime stays 0 until the first timed show, so the
				// start-up keys apply only before it. firstTimeInterval is read only when the
				// build number is 0.
				if (lastInterstitialDisplayedTime == 0.0f) {
					if (GetLastBuildNumber () == 0) {
						// first time user's first interval, optionally
						timeInterval = config.Get ("firstTimeInterval", -1);
					}
					if (timeInterval == -1) {
						// on re-starts, a public-accessible option
						timeInterval = config.Get ("startAppTimeInterval", -1);
					}
				}
				if (timeInterval == -1) {
					// usual case, configures behavior after initial ad and on subsequent restarts
					timeInterval = config.Get ("timeInterval", -1);
				}
			}

			// min 1 second
			if (timeInterval < 1) {
				// default 60 seconds
				timeInterval = 60;
			}

			return timeInterval;
		}

		public bool ShouldLoadSampleAds()
		{
			return false;
		}

		public bool IsAnyNetworkHandlingTouches()
		{
			Dictionary<string, AdAdapter> cache;
			// for performance - only allow chartboost - but can extend as desired
			if (loadedAdapters.TryGetValue("Chartboost", out cache))
			{
				// Returns the first Chartboost adapter's answer, and an exception counts as not
				// handling touches.
				foreach (AdAdapter adAdapter in cache.Values)
				{
					ChartboostInterstitialAdapter cbAdapter = adAdapter as ChartboostInterstitialAdapter;
					if (cbAdapter != null)
					{
						try
						{
							return cbAdapter.IsImpressionVisible();
						}
						catch (Exception)
						{
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// One pending incentivized request per ad point name; Displayed stops the ad from being
		/// shown twice for the same request.
		/// </summary>
		private class IncentivizedAdInfo
		{
			// can be null, which means we didn't fetch an ad point (purely cached watch), but instead an AdAdapter
			public string AdPointName;

			// called after an ad has succeeded or failed loading in the context of a LoadIncentivized call, not
			// to be confused with success/fail display events (LoadIncentivized explicitly causes a Show when it
			// succeeds, which is why this workaround is needed) or any non-incentivized ad show/hide events
			public Action<IncentivizedAdResult> Callback;

			public bool Displayed;

		}

		public void LoadAndShowIncentivizedInterstitial (CurrencyType currency, string adPoint, Action<IncentivizedAdResult> callback)
		{
			// A null callback returns before analytics are logged or anything is loaded.
			if (callback == null) {
				return;
			}

			RebarAnalyticsEvents.StartIncentivizedAd (currency, adPoint);

			// if for some insane reason there's a second outstanding incentivized callback request,
			// don't orphan the first call and also don't discard the new one, but rather invoke a
			// special cancel result for the first one
			{
				IncentivizedAdInfo info;
				if (incentivizedAdCallbacks.TryGetValue (adPoint, out info)) {
					// The earlier request gets Canceled, but its entry is not removed; the
					// assignment below replaces it, so later results reach only the new callback.
					info.Callback (IncentivizedAdResult.Canceled);
				}
			}

			var newInfo = new IncentivizedAdInfo ();
			newInfo.AdPointName = adPoint;
			newInfo.Callback = callback;
			newInfo.Displayed = false;

			incentivizedAdCallbacks [adPoint] = newInfo;

			InterstitialAdPoint adPointObj = GetOrCreateInterstitialAdPoint (adPoint, true);
			// When no ad is ready yet, AdDidReceiveAd shows it once loading completes.
			if (adPointObj.IsInterstitialAdReady()) // pre-cached, pre-boundarycheck case goes straight to the show path
			{
				newInfo.Displayed = true;
				adPointObj.ShowInterstitialAd (null);
			}
		}

		public void CancelLoadAndShowIncentivizedInterstitial(string adPoint)
		{
			IncentivizedAdInfo info;
			// Cancelling works only before display; once shown, the result comes through
			// DoIncentivizedAdCallback.
			if (incentivizedAdCallbacks.TryGetValue (adPoint, out info) && !info.Displayed) {
				incentivizedAdCallbacks.Remove (adPoint);
				info.Callback (IncentivizedAdResult.Canceled);
			}
		}

		internal void AdDidReceiveAd(AdPoint adPoint)
		{
			IncentivizedAdInfo info;
			// Displayed guards against a second show when the ready path in
			// LoadAndShowIncentivizedInterstitial has already shown the ad.
			if (incentivizedAdCallbacks.TryGetValue (adPoint.AdPointName, out info) && !info.Displayed) {	// a non-displayed incentivized ad
				info.Displayed = true;
				InterstitialAdPoint interstitialAdPoint = GetOrCreateInterstitialAdPoint(adPoint.AdPointName, true);
				interstitialAdPoint.ShowInterstitialAd (null);
			}
		}

		internal void AdFailedToLoadAd(AdPoint adPoint)
		{
			// For ad points with no pending incentivized request, these events find no entry and
			// do nothing.
			DoIncentivizedAdCallback (adPoint.AdPointName, null, IncentivizedAdResult.ContentUnavailable);
		}

		internal void AdDidHideModal(AdPoint adPoint)
		{
			DoIncentivizedAdCallback (adPoint.AdPointName, null, IncentivizedAdResult.NotCompleted);
		}

		internal void AdDidCompleteIncentivizedAction(AdPoint adPoint)
		{
			DoIncentivizedAdCallback (adPoint.AdPointName, null, IncentivizedAdResult.Completed);
		}

		private void DoIncentivizedAdCallback (string adPoint, string adType, IncentivizedAdResult result)
		{
			IncentivizedAdInfo info;
			if (incentivizedAdCallbacks.TryGetValue (adPoint, out info)) {
				// The entry is removed before the callback is scheduled, so each request gets
				// exactly one result. Example: Completed followed by a hide delivers only
				// Completed.
				incentivizedAdCallbacks.Remove (adPoint);
				ThreadingUtil.Instance.RunLater ( () => {
					info.Callback (result);
				}, 0f);
			}
		}

		// maps our spec'd point naming to the callback structure
		private Dictionary<string, IncentivizedAdInfo> incentivizedAdCallbacks = new Dictionary<string, IncentivizedAdInfo> ();
	}
}
