/*
 * Interstitial adapter for Unity Ads on one zone, taken from the config's "zoneID" entry with
 * "video" as default. LoadAd reports success at once if the zone is ready; otherwise it checks
 * readiness every 3 seconds through ThreadingUtil.RunLater, up to 10 checks, then reports a
 * timeout failure. Showing sends both show notifications before calling Advertisement.Show, and
 * the result callback sends both hide notifications.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using Rebar.Util;

namespace Rebar.Sauron
{
	public class UnityInterstitialAdapter : InterstitialAdAdapter
	{
		internal UnityInterstitialAdapter (Dictionary<string, object> config) : base(config)
		{
			zoneID = config.Get<string> ("zoneID", "video");
		}

		string zoneID;
		private bool CheckingForLoadedAd;
		private const float SecondsBetweenTry = 3f;
		private const int MaxTries = 10;
		private int tries;
		
		internal override void LoadAd()
		{
			if (Advertisement.IsReady (zoneID))
			{
				CheckingForLoadedAd = false;
				LoadedAd ();
			}
			else
			{
				tries = 0;
				CheckForLoadedAd ();
			}
		}
		
		void CheckForLoadedAd()
		{
			// The flag allows only one pending check; an immediate success in LoadAd clears it, so
			// an already scheduled callback then does nothing.
			if (CheckingForLoadedAd)
				return;
			
			CheckingForLoadedAd = true;
			ThreadingUtil.Instance.RunLater( 
				() =>
				{
                    if (CheckingForLoadedAd)
					{
						CheckingForLoadedAd = false;
						// Example: if the zone never becomes ready, tries climbs from 1 to 10 and
						// the failure message reports 10 * 3 = 30 seconds.
						tries++;

						if (Advertisement.IsReady (zoneID))
						{
							LoadedAd ();
						}
						else if (tries < MaxTries)
							CheckForLoadedAd ();
						else
							FailedToLoadAd ("timed out - no ad available after " + (MaxTries * SecondsBetweenTry) + " seconds", isPossiblyTemporary: false, failureType: AdLoadFailureType.MiscFail);
					}
				},
					 SecondsBetweenTry
			);
		}

        protected override void ShowInterstitial()
        {
            // Both show notifications fire up front rather than from ad callbacks.
            WillShowModalView();
            DidShowModalView();
            Advertisement.Show(zoneID, new ShowOptions { resultCallback = HandleShowResult });
        }

        void HandleShowResult (ShowResult result)
		{
			// Only Finished counts as a completed incentivized view; Skipped and Failed only log,
			// and the hide notifications run for every result.
			switch (result)
			{
			case ShowResult.Finished:
				IncentivizedActionCompleted();
				break;
			case ShowResult.Skipped:
				Debug.Log ("The ad was skipped before reaching the end.");
				break;
			case ShowResult.Failed:
				Debug.LogError ("The ad failed to be shown.");
				break;
			}

			WillHideModalView();
			DidHideModalView();
		}

		public override string Type { get { return "Unity"; } }
	}
}
