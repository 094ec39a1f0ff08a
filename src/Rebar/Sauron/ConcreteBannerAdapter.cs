/*
 * Drives a ConcreteAd as a banner. The constructor creates the ad for a unit ID and subscribes to
 * its events, and LoadAd asks it for an ad. Its load success, load failure and click events are
 * passed to the base adapter's LoadedAd, FailedToLoadAd and AdClicked, which update the load
 * state, tell the waiting ad points and report to analytics.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Sauron
{
	/// <summary>
	/// Wraps a ConcreteAd as a banner, as ConcreteInterstitialAdapter does for interstitials.
	/// </summary>
	public class ConcreteBannerAdapter : BannerAdAdapter
	{
		private ConcreteAd ad;

		public ConcreteBannerAdapter(Dictionary<string, object> config, AdPoint adPoint) : base (config)
		{
			// A non-empty "adPoint" config value names the unit; otherwise the ad point's own name.
			string unitID = config.Get ("adPoint", string.Empty);
			if (string.IsNullOrEmpty (unitID))
			{
				unitID = adPoint.AdPointName;
			}

			ad = new ConcreteAd(unitID, isInterstitial: false);
			ad.AdLoadSucceeded += HandleAdLoadSucceeded;
			ad.AdLoadFailed += HandleAdLoadFailed;
			ad.AdClicked += HandleAdClicked;
		}

		void HandleAdLoadSucceeded (object sender, ConcreteAd.AdLoadEventArgs e)
		{
			LoadedAd ();
		}

		void HandleAdLoadFailed (object sender, ConcreteAd.AdLoadEventArgs e)
		{
			// The "No available ad inventory" error counts as NotFilled, so analytics logs
			// AdNotFilled instead of AdRequestFailed; both branches pass isPossiblyTemporary as
			// false.
			if (e.Error == "No available ad inventory")
				FailedToLoadAd (e.Error, isPossiblyTemporary: false, failureType: AdLoadFailureType.NotFilled);
			else
				FailedToLoadAd (e.Error, isPossiblyTemporary: false, failureType: AdLoadFailureType.MiscFail);
		}

		void HandleAdClicked (object sender, ConcreteAd.AdClickedEventArgs e)
		{
			AdClicked ();
		}

		public override string Type { get { return "ConcreteAd"; } }

		public ConcreteAd Ad { get { return ad; } }

		internal override void LoadAd ()
		{
			ad.RequestAd ();
		}
	}
}
