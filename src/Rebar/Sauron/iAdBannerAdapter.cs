using System;
using System.Collections.Generic;

using UnityEngine;

using Rebar.Util;

namespace Rebar.Sauron
{
	/// <summary>
	/// Looks for the iAd banner plug-in by name, as the other adapters do. This build has no such
	/// plug-in, so every load reports it missing and the ad point moves on to its next adapter.
	/// </summary>
	public class iAdBannerAdapter : BannerAdAdapter
	{
		private Type pluginClass;

		internal iAdBannerAdapter(Dictionary<string, object> config) : base(config) {
			try {
				pluginClass = System.Type.GetType("UnityEngine.iOS.ADBannerView, UnityEngine");
			} catch(Exception) {}
		}

		public override string Type { get { return "iAd"; } }

		internal override void LoadAd() {
			if(pluginClass == null) {
				FailedToLoadAd("iAd banner class was not found.", true);
				return;
			}
			FailedToLoadAd("iAd banner is not supported in this build.", true);
		}
	}
}
