using System;
using System.Collections.Generic;

using UnityEngine;

using Rebar.Util;

using System.Reflection;

namespace Rebar.Sauron
{
	public class InMobiInterstitialAdapter : InterstitialAdAdapter
	{
		private string appID;
		private Type inMobiManagerClassReference;

		public InMobiInterstitialAdapter(Dictionary<string, object> config) : base(config) {

			//Cool trick for detecting whether or not the game developer has integrated the plugin for each SDK.
			//We just attempt to load the class via reflection - this will fail horribly if the class isn't there, 
			//but we catch those and just silently pass that back because all guards are in place if that's the case.
			try {
				// A null type means the InMobi plugin is missing; unlike the other adapters,
				// LoadAd and ShowInterstitial have no null guard for this field.
				inMobiManagerClassReference = System.Type.GetType("InMobiAdManager, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
			} catch(Exception) {}

			if(inMobiManagerClassReference != null) {
				//If we've got the reference, go ahead and prime in mobi.
				ConfigureInMobiInterstitialAdapter(config);
			}
		}

		public override string Type { get { return "InMobiInterstitial"; } }

		void ConfigureInMobiInterstitialAdapter(Dictionary<string, object> config) {
			appID = config.Get<string,string,object>("appID");

			// Init must run before the listeners are attached; the adapter instance itself is
			// passed so the plugin can call the public on... methods below.
			inMobiManagerClassReference.GetMethod("Init").Invoke(null, new string[] { appID });
			inMobiManagerClassReference.GetMethod("AddListeners").Invoke(null, new object[] { this } );

		}

		internal override void LoadAd() {
			inMobiManagerClassReference.GetMethod("LoadInterstitialAd").Invoke(null, new string[] { appID });
		}

		protected override void ShowInterstitial() {
			WillShowModalView();
			inMobiManagerClassReference.GetMethod("ShowInterstitialAd").Invoke(null, null);
		}

		///
		/// In-Mobi Listeners.
		///

		public void onDismissInterstitialScreenEvent() {
			WillHideModalView();
			DidHideModalView();
		}


		public void onDismissInterstitialScreenEventWithError(string error) {
			WillHideModalView();
			DidHideModalView();
		}

		public void onInterstitialFailedEvent(string error) {
			// Any error text containing "fill", in any case, is classed as no fill.
			if(error.ToLower().IndexOf("fill") > -1) {
				FailedToLoadAd(error, false, AdLoadFailureType.NotFilled);
			}else {
				FailedToLoadAd(error, false, AdLoadFailureType.MiscFail);
			}
		}

		public void onInterstitialInteractionEvent(Dictionary<string, object> data) {
			AdClicked();
		}

		public void onInterstitialLoadedEvent() {
			LoadedAd();
		}


		public void onShowInterstitialScreenEvent() {
			DidShowModalView();
		}
	}
}
