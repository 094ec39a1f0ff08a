/*
 * Adapts a Chartboost interstitial to the InterstitialAdAdapter lifecycle entirely through
 * reflection, so the adapter builds and runs even when the Chartboost plugin type cannot be found.
 * The constructor looks the type up and, only if it is found, reads credentials, hooks the back
 * button, subscribes to six static Chartboost events and calls a native init method. LoadAd and
 * ShowInterstitial call static methods for the "Default" location. The event handlers turn
 * Chartboost callbacks into LoadedAd, FailedToLoadAd, AdClicked and the modal show/hide calls.
 */
using System;
using UnityEngine;


using System.Reflection;
using System.Collections.Generic;

using Rebar.Util;

namespace Rebar.Sauron
{
	public class ChartboostInterstitialAdapter : InterstitialAdAdapter
	{
		private Type chartboostClass;
		private string appID;
		private string appSignature;

		/// <summary>
		/// Set when the native init call throws; from then on every LoadAd reports failure instead
		/// of touching Chartboost.
		/// </summary>
		private bool nativeFailure;

		internal ChartboostInterstitialAdapter(Dictionary<string, object> config) : base(config) {

			//Cool trick for detecting whether or not the game developer has integrated the plugin for each SDK.
			//We just attempt to load the class via reflection - this will fail horribly if the class isn't there, 
			//but we catch those and just silently pass that back because all guards are in place if that's the case.
			try {
				// With an assembly-qualified name, GetType returns null rather than throwing when
				// the type is absent, which leaves chartboostClass null and skips configuration.
				chartboostClass = System.Type.GetType("ChartboostSDK.Chartboost, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
			} catch(Exception) {}

			if(chartboostClass != null) {
				//If we've got the reference, go ahead and prime Chartboost. Note that this does NOT cache an ad.
				ConfigureChartboost(config);
			}
		}

		void ConfigureChartboost(Dictionary<string, object> config) {
			appID = config.Get<string,string,object>("appID");
			appSignature = config.Get<string,string,object>("appSignature");
			// Sample-ad mode replaces whatever credentials the config supplied.
			if(AdManager.Instance.ShouldLoadSampleAds()) {
				appID = "YOUR_CHARTBOOST_SAMPLE_APP_ID";
				appSignature = "YOUR_CHARTBOOST_SAMPLE_APP_SIGNATURE";
			}
			
			// Missing or empty credentials leave the adapter without event handlers and without
			// calling native init.
			if(appID == null || appSignature == null || appID.Length == 0 || appSignature.Length == 0) {
				return;
			}

			SauronBehaviour.AssignBackButtonOverride(BackPressedInterruptionListener);

			var didFailToLoadInterstitial = chartboostClass.GetEvent("didFailToLoadInterstitial");  // Assumes event
			MethodInfo failedToLoadInterstitialMethodInfo = typeof(ChartboostInterstitialAdapter).GetMethod("DidFailToLoadInterstitialEvent", BindingFlags.NonPublic | BindingFlags.Instance);
		    Delegate d = Delegate.CreateDelegate(didFailToLoadInterstitial.EventHandlerType, this, failedToLoadInterstitialMethodInfo);
		    // A null target subscribes to a static event, so the handler is attached to the shared
		    // Chartboost type rather than to an instance.
		    didFailToLoadInterstitial.AddEventHandler(null, d);

			var didDismissInterstitial = chartboostClass.GetEvent("didDismissInterstitial");  // Assumes event
			Delegate d2 = Delegate.CreateDelegate(didDismissInterstitial.EventHandlerType, this, "DidDismissInterstitialEvent");
		    didDismissInterstitial.AddEventHandler(null, d2);

			var didCloseInterstitial = chartboostClass.GetEvent("didCloseInterstitial");  // Assumes event
		    Delegate d3 = Delegate.CreateDelegate(didCloseInterstitial.EventHandlerType, this, "DidCloseInterstitialEvent");
		    didCloseInterstitial.AddEventHandler(null, d3);

			var didClickInterstitial = chartboostClass.GetEvent("didClickInterstitial");  // Assumes event
		    Delegate d4 = Delegate.CreateDelegate(didClickInterstitial.EventHandlerType, this, "DidClickInterstitialEvent");
		    didClickInterstitial.AddEventHandler(null, d4);

			var didCacheInterstitial = chartboostClass.GetEvent("didCacheInterstitial");  // Assumes event
			Delegate d5 = Delegate.CreateDelegate(didCacheInterstitial.EventHandlerType, this, "DidCacheInterstitialEvent");
		    didCacheInterstitial.AddEventHandler(null, d5);

			var didDisplayInterstitial = chartboostClass.GetEvent("didDisplayInterstitial");  // Assumes event
		    Delegate d6 = Delegate.CreateDelegate(didDisplayInterstitial.EventHandlerType, this, "DidShowInterstitialEvent");
		    didDisplayInterstitial.AddEventHandler(null, d6);

		    //These fire only if there is a native issue, such as the app signature is invalid or something.
	        try {
				// The two credentials are passed as a string array matching the static method's
				// parameters; any exception, including one wrapped by Invoke, marks nativeFailure.
				chartboostClass.GetMethod("DoInitLikeValdaRelWantsToDo").Invoke(null, new string[] { appID, appSignature });
	        } catch(Exception e) {
				nativeFailure = true;
				Debug.LogError("Unable to initialize chartboost: " + e);
			}
		}

		void RegisterEvent(string eventName, string delegateName) {
			var evt = chartboostClass.GetEvent(eventName);  // Assumes event
			Delegate del = Delegate.CreateDelegate(evt.EventHandlerType, this, delegateName);
		    evt.AddEventHandler(null, del);
		}

		internal override void LoadAd() {
			if(nativeFailure) {
				FailedToLoadAd("Chartboost native initialization failed.", true);
				return;
			}
			if(chartboostClass == null) {
				FailedToLoadAd("Chartboost class was not found.", true);
				return;
			}
			// An ad already cached for "Default" is reported loaded immediately; otherwise
			// cacheInterstitial starts a fetch whose outcome arrives through
			// DidCacheInterstitialEvent or DidFailToLoadInterstitialEvent.
			if((bool)chartboostClass.GetMethod("hasInterstitial").Invoke(null, new string[] { "Default" })) {
				LoadedAd();
			} else {
				chartboostClass.GetMethod("cacheInterstitial").Invoke(null, new string[] { "Default" });
			}
		}

		public override string Type { get { return "Chartboost"; } }

		protected override void ShowInterstitial() {
			WillShowModalView();
			// With nothing cached, the remaining show and hide calls are made at once so the
			// sequence begun by WillShowModalView still completes.
			if((bool)chartboostClass.GetMethod("hasInterstitial").Invoke(null, new string[] { "Default" })) {
				chartboostClass.GetMethod("showInterstitial").Invoke(null, new string[] { "Default" });
			} else {
				DidShowModalView();
				WillHideModalView();
				DidHideModalView();
			}
		}

		bool BackPressedInterruptionListener() {
			// Returns false while Chartboost reports it is using the escape press, and true
			// otherwise.
			var ret = (bool) chartboostClass.GetMethod("EscapePressedIsChartboostUsing").Invoke(null, null);
			if(ret) {
				return false;
			} 
			return true;
		}

		void DidFailToLoadInterstitialEvent(String location, int errorCode) {
			// Only code 6 is classed as NotFilled; every other code becomes MiscFail, with the
			// code kept in the message.
			switch(errorCode) {
				case 6:
					FailedToLoadAd("Chartboost failed to load an ad with error code: " + errorCode, false, AdLoadFailureType.NotFilled);
					break;
				default:
					FailedToLoadAd("Chartboost failed to load an ad with error code: " + errorCode, false, AdLoadFailureType.MiscFail);
					break;
			}
		}

		void DidDismissInterstitialEvent(String location) {
			WillHideModalView();
		}

		void DidCloseInterstitialEvent(String location) {
			DidHideModalView();
		}

		/// <summary>
		/// A click is also treated as the end of the view, calling DidHideModalView without a
		/// preceding WillHideModalView.
		/// </summary>
		void DidClickInterstitialEvent(String location) {
			AdClicked();
			DidHideModalView();
		}

		void DidCacheInterstitialEvent(String location) {
			LoadedAd();
		}

		void DidShowInterstitialEvent(String location) {
			DidShowModalView();
		}

		public bool IsImpressionVisible() { 
			return (bool) chartboostClass.GetMethod("isImpressionVisible").Invoke(null, null);
		}

	}
}
