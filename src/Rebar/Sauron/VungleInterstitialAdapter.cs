using System;
using System.Collections.Generic;

using UnityEngine;

using Rebar.Util;

using System.Reflection;

namespace Rebar.Sauron
{
	public class VungleInterstitialAdapter : InterstitialAdAdapter
	{
		public VungleInterstitialAdapter(Dictionary<string, object> config) : base(config) {

			//Cool trick for detecting whether or not the game developer has integrated the plugin for each SDK.
			//We just attempt to load the class via reflection - this will fail horribly if the class isn't there, 
			//but we catch those and just silently pass that back because all guards are in place if that's the case.
			try {
				// A null type means the Vungle plugin is missing; LoadAd checks for that and fails
				// fatally.
				vungleManagerClassReference = System.Type.GetType("VungleManager, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
			} catch(Exception) {}

			if(vungleManagerClassReference != null) {
				//If we've got the reference, go ahead and prime Vungle.
				ConfigureVungle(config);
			}
		}

		private Type vungleManagerClassReference;

		void ConfigureVungle(Dictionary<string, object> config) {
			string defaultAppID = config.Get<string,string,object>("appID");
			// Sample-ad mode replaces the configured app ID; with no usable ID the adapter returns
			// before subscribing or configuring.
			if(AdManager.Instance.ShouldLoadSampleAds()) {
				defaultAppID = "YOUR_VUNGLE_SAMPLE_APP_ID";
			}
			
			if(defaultAppID == null || defaultAppID.Length == 0) {
				return;
			}

			// Handlers are added to static Vungle events (target null), so each adapter instance
			// subscribes again.
			EventInfo cAAAE = vungleManagerClassReference.GetEvent("CachedAdAvailableEvent");  // Assumes event
		    Delegate cAAAD = Delegate.CreateDelegate(cAAAE.EventHandlerType, this, "HandleCachedAdAvailableEvent");
		    cAAAE.AddEventHandler(null, cAAAD);
			
			EventInfo wSAE = vungleManagerClassReference.GetEvent("WillShowAdEvent");  // Assumes event
			Delegate wSAD = Delegate.CreateDelegate(wSAE.EventHandlerType, this, "HandleWillShowAdEvent");
		    wSAE.AddEventHandler(null, wSAD);

			EventInfo wCAWVIE = vungleManagerClassReference.GetEvent("WillCloseAdWithViewInfoEvent");  // Assumes event
			Delegate wCAWVID = Delegate.CreateDelegate(wCAWVIE.EventHandlerType, this, "HandleWillCloseAdWithViewInfoEvent");
		    wCAWVIE.AddEventHandler(null, wCAWVID);

			EventInfo wCPSE = vungleManagerClassReference.GetEvent("WillCloseProductSheetEvent");  // Assumes event
			Delegate wCPSD = Delegate.CreateDelegate(wCPSE.EventHandlerType, this, "HandleWillCloseProductSheetEvent");
		    wCPSE.AddEventHandler(null, wCPSD);

			EventInfo uAuE = vungleManagerClassReference.GetEvent("OnAdUnavailableEvent");  // Assumes event
			Delegate uAuD = Delegate.CreateDelegate(uAuE.EventHandlerType, this, "HandleOnAdUnavailableEvent");
		    uAuE.AddEventHandler(null, uAuD);

		    // The native configure call is posted to the Unity main thread, while the
		    // subscriptions above happen on the calling thread.
		    ThreadingUtil.Instance.RunOnUnityMainThread(delegate() {
                vungleManagerClassReference.GetMethod("ConfigureVungle").Invoke(null, new string[] { defaultAppID });
            });
		}

		internal override void LoadAd() {
			if(vungleManagerClassReference == null) {
				FailedToLoadAd("Couldn't find VungleManager class reference.", true);
				return;
			}
			ThreadingUtil.Instance.RunOnUnityMainThread(delegate() {
			  // The cache check runs on the main thread. With an ad already cached no
			  // CachedAdAvailableEvent will come, so the load is reported here and notified is
			  // set.
			  if((bool)vungleManagerClassReference.GetMethod("IsAdCached").Invoke(null, null)) {
					//We fire one event since if it's cached we won't get a cached event.
					notified = true;
					LoadedAd();
				} else {
					//We should wait - vungle will try to fetch.
					BeginListeningForAdsLoading(1f);
				}
			});
		}

		public override string Type { get { return "Vungle"; } }

		protected override void ShowInterstitial() {
			WillShowModalView();
			vungleManagerClassReference.GetMethod("ShowInterstitial").Invoke(null, null);
		}

		//Vungle Callbacks

		private void HandleCachedAdAvailableEvent() {
			notified = true;
			LoadedAd();
		}

		private void HandleWillShowAdEvent() {
			DidShowModalView();
		}

		private void HandleWillCloseAdWithViewInfoEvent(bool isGoingToDownload) {
			// When the close leads to a download, the hide pair is deferred to
			// HandleWillCloseProductSheetEvent so the modal isn't reported closed while the
			// product sheet is open.
			if(!isGoingToDownload) {
				WillHideModalView();
				DidHideModalView();
			}
		}

		private void HandleWillCloseProductSheetEvent() {
			WillHideModalView();
			DidHideModalView();
		}

		private void HandleOnAdUnavailableEvent(string errorMessage) {
			notified = true;
			// Messages containing "fill", in any case, count as no fill; others are general
			// failures.
			if(errorMessage.ToLower().IndexOf("fill") > -1) {
				FailedToLoadAd(errorMessage, false, AdLoadFailureType.NotFilled);
			}else {
				FailedToLoadAd(errorMessage, false, AdLoadFailureType.MiscFail);
			}
		}
	}
}
