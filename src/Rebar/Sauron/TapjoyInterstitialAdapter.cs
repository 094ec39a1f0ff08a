/*
 * Adapts a Tapjoy placement, named by the config's "placement" entry, to the InterstitialAdAdapter
 * lifecycle by listening to notifications posted through NotificationCenter rather than to
 * Tapjoy's own callbacks. LoadAd creates the placement and registers observers before requesting
 * content, and ShowInterstitial shows it. The observers turn request and content notifications
 * into load results, modal show/hide calls and incentivized-completion reports.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Rebar.Util;

namespace Rebar.Sauron
{
	public class TapjoyInterstitialAdapter : InterstitialAdAdapter
	{
		TapjoyUnity.TJPlacement tapjoyEvent;
		string eventName;

		internal TapjoyInterstitialAdapter(Dictionary<string, object> config) : base(config) {
			ConfigureTapjoy(config);
		}

		void ConfigureTapjoy (Dictionary<string, object> config) {
			eventName = config.Get<string,string,object>("placement");
		}

		internal override void LoadAd() {
			if(string.IsNullOrEmpty(eventName)) {
				FailedToLoadAd("No eventName for Tapjoy ad", true);
				return;
			}
			// A new placement is created on each load, and the observers below are registered with
			// it as the third argument.
			tapjoyEvent = TapjoyUnity.TJPlacement.CreatePlacement(eventName);
			TapjoyPlacementNotifier.Instance.EnsureInitialized();
			//By doing this, we won't have to care how TJ implements ads; it will just inform us on whether or not they have an ad.
			NotificationCenter.DefaultCenter.AddObserver(RequestSucceeded, "TapjoyPlacementNotifierRequestSucceeded", this.tapjoyEvent);
			NotificationCenter.DefaultCenter.AddObserver(RequestFailed, "TapjoyPlacementNotifierRequestFailed", this.tapjoyEvent);
			NotificationCenter.DefaultCenter.AddObserver(ContentReady, "TapjoyPlacementNotifierContentReady", this.tapjoyEvent);
			NotificationCenter.DefaultCenter.AddObserver(ContentDidAppear, "TapjoyPlacementNotifierContentShown", this.tapjoyEvent);
			NotificationCenter.DefaultCenter.AddObserver(ContentDidDisappear, "TapjoyPlacementNotifierContentDismissed", this.tapjoyEvent);

			// Observers are in place before RequestContent, so none of its notifications are
			// missed; without a connection the load fails at once.
			if(TapjoyUnity.Tapjoy.IsConnected) {
				tapjoyEvent.RequestContent();
			} else {
				FailedToLoadAd("Tapjoy not connected", false);
			}
		}

		public override string Type { get { return "TapjoyInterstitial"; } }

		protected override void ShowInterstitial() {
			WillShowModalView();
			tapjoyEvent.ShowContent();
		}

		void RequestSucceeded(Notification note) {
			//We could get a success message, but no fill.
			if(!tapjoyEvent.IsContentReady() && !tapjoyEvent.IsContentAvailable()) {
				FailedToLoadAd("Tapjoy succeeded but had no content", false, AdLoadFailureType.NotFilled);
			}
		}

		void RequestFailed(Notification note) {
			FailedToLoadAd(note.UserInfo.Get<string,string,object>("error", "No error specified"), false, AdLoadFailureType.MiscFail);
		}

		void ContentReady(Notification note) {
			if(tapjoyEvent.IsContentReady()) {
				LoadedAd();
			}
		}

		void ContentDidAppear(Notification note) {
			DidShowModalView();
			// OnVideoComplete is subscribed only while content is on screen, so
			// IncentivizedActionCompleted fires for completions between appearance and dismissal.
			TapjoyUnity.Tapjoy.OnVideoComplete += HandleVideoAdCompleted;
		}

		void HandleVideoAdCompleted() {
			IncentivizedActionCompleted();
		}

		public void ContentDidDisappear(Notification note) {
			WillHideModalView();
			DidHideModalView();
			TapjoyUnity.Tapjoy.OnVideoComplete -= HandleVideoAdCompleted;
		}
	}
}
