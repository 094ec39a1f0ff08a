using System;
using System.Collections.Generic;

using UnityEngine;

using Rebar.Util;

namespace Rebar.Sauron
{
	/// <summary>
	/// Looks for the AdMob banner plug-in by name, as the other adapters do. This build has no such
	/// plug-in, so every load reports it missing and the ad point moves on to its next adapter.
	/// </summary>
	public class AdMobBannerAdapter : BannerAdAdapter
	{
		private Type pluginClass;

		internal AdMobBannerAdapter(Dictionary<string, object> config) : base(config) {
			try {
				pluginClass = System.Type.GetType("GoogleMobileAds.Api.BannerView, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
			} catch(Exception) {}
		}

		public override string Type { get { return "AdMob"; } }

		internal override void LoadAd() {
			if(pluginClass == null) {
				FailedToLoadAd("AdMob banner class was not found.", true);
				return;
			}
			FailedToLoadAd("AdMob banner is not supported in this build.", true);
		}
	}
}
