using System;
using System.Collections.Generic;

using UnityEngine;

using Rebar.Util;

namespace Rebar.Sauron
{
	/// <summary>
	/// Looks for the Amazon Mobile Ads plug-in by name, as the other adapters do. This build has no such
	/// plug-in, so every load reports it missing and the ad point moves on to its next adapter.
	/// </summary>
	public class AmazonInterstitialAdapter : InterstitialAdAdapter
	{
		private Type pluginClass;

		internal AmazonInterstitialAdapter(Dictionary<string, object> config) : base(config) {
			try {
				pluginClass = System.Type.GetType("com.amazon.mas.cpt.ads.AmazonMobileAdsImpl, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
			} catch(Exception) {}
		}

		public override string Type { get { return "AmazonInterstitial"; } }

		internal override void LoadAd() {
			if(pluginClass == null) {
				FailedToLoadAd("Amazon Mobile Ads class was not found.", true);
				return;
			}
			FailedToLoadAd("Amazon Mobile Ads is not supported in this build.", true);
		}

		protected override void ShowInterstitial()
		{
			// Nothing is ever loaded here, so AdManager never asks to show.
		}
	}
}
