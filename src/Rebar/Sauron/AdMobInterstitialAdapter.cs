using System;
using System.Collections.Generic;

using UnityEngine;

using Rebar.Util;

namespace Rebar.Sauron
{
	/// <summary>
	/// Looks for the AdMob interstitial plug-in by name, as the other adapters do. This build has no such
	/// plug-in, so every load reports it missing and the ad point moves on to its next adapter.
	/// </summary>
	public class AdMobInterstitialAdapter : InterstitialAdAdapter
	{
		private Type pluginClass;

		internal AdMobInterstitialAdapter(Dictionary<string, object> config) : base(config) {
			try {
				pluginClass = System.Type.GetType("GoogleMobileAds.Api.InterstitialAd, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
			} catch(Exception) {}
		}

		public override string Type { get { return "AdMobInterstitial"; } }

		internal override void LoadAd() {
			if(pluginClass == null) {
				FailedToLoadAd("AdMob interstitial class was not found.", true);
				return;
			}
			FailedToLoadAd("AdMob interstitial is not supported in this build.", true);
		}

		protected override void ShowInterstitial()
		{
			// Nothing is ever loaded here, so AdManager never asks to show.
		}
	}
}
