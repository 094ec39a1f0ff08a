/*
 * Singleton that, in its private constructor, subscribes once to Tapjoy's static placement events
 * and the currency balance callback. It rebroadcasts each placement event through
 * NotificationCenter under its public name constants, with the placement as sender. Showing
 * content pauses the AudioListener and dismissing it unpauses it. After a dismissal it requests
 * the currency balance and, while the reported balance matches the last one seen, asks again after
 * up to five delays, stopping at the first change.
 */
using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;

using TapjoyUnity;

namespace Rebar.Sauron
{
	/// <summary>
	/// Facade for Tapjoy, because Tapjoy doesn't have it.
	/// </summary>
	public class TapjoyPlacementNotifier
	{
		/// <summary>
		/// The instance is built during type initialization, so the handlers are attached the first
		/// time the class is used and never twice.
		/// </summary>
		public static readonly TapjoyPlacementNotifier Instance = new TapjoyPlacementNotifier();

		public void EnsureInitialized ()
		{
			// Connects only when not already connected, so repeated calls are harmless.
			if (!Tapjoy.IsConnected)
				Tapjoy.Connect ();
		}

		TapjoyPlacementNotifier ()
		{
			TJPlacement.OnContentDismiss += HandleContentDismiss;
			TJPlacement.OnContentReady += HandleContentReady;
			TJPlacement.OnContentShow += HandleContentShow;
			TJPlacement.OnRequestFailure += HandleRequestFailure;
			TJPlacement.OnRequestSuccess += HandleRequestSuccess;

			Tapjoy.OnGetCurrencyBalanceResponse += OnGetCurrencyBalanceResponse;
		}

		void HandleContentDismiss ( TJPlacement placement )
		{
			// Audio is resumed before observers are notified; after that a fresh balance poll
			// starts.
			AudioListener.pause = false;
			NotificationCenter.DefaultCenter.PostNotification (ContentDismissed, placement);

			RefreshCurrencyNow ();
		}
		public const string ContentDismissed = "TapjoyPlacementNotifierContentDismissed";

		void HandleContentReady ( TJPlacement placement )
		{
			NotificationCenter.DefaultCenter.PostNotification (ContentReady, placement);
		}
		public const string ContentReady = "TapjoyPlacementNotifierContentReady";

		void HandleContentShow ( TJPlacement placement )
		{
			AudioListener.pause = true;
			NotificationCenter.DefaultCenter.PostNotification (ContentShown, placement);
		}
		public const string ContentShown = "TapjoyPlacementNotifierContentShown";

		void HandleRequestFailure ( TJPlacement placement, string error )
		{
			// The error text travels in the user-info dictionary under ErrorKey, not as the
			// sender.
			NotificationCenter.DefaultCenter.PostNotification (RequestFailed, placement, new Dictionary<string, object> { { ErrorKey, error } });
		}
		public const string RequestFailed = "TapjoyPlacementNotifierRequestFailed";
		public const string ErrorKey = "error";

		void HandleRequestSuccess ( TJPlacement placement )
		{
			NotificationCenter.DefaultCenter.PostNotification (RequestSucceeded, placement);
		}
		public const string RequestSucceeded = "TapjoyPlacementNotifierRequestSucceeded";

		/// <summary>
		/// Retry delays, indexed by tries; lastBalance starts at -1 so the first response with a
		/// real balance counts as a change and ends polling.
		/// </summary>
		readonly float[] Delays = new float[] { 3f, 7f, 10f, 15f, 25f };
		int lastBalance = -1;
		int tries = 0;
		object refreshBalanceRunReceipt;

		void RefreshCurrencyNow ()
		{
			// Cancelling any pending retry keeps at most one scheduled, and resetting tries gives
			// each dismissal the full delay schedule.
			if (refreshBalanceRunReceipt != null)
			{
				ThreadingUtil.Instance.CancelRunLater (refreshBalanceRunReceipt);
				refreshBalanceRunReceipt = null;
			}

			tries = 0;
			Tapjoy.GetCurrencyBalance ();
		}

		void OnGetCurrencyBalanceResponse (string currencyName, int balance)
		{
			if (refreshBalanceRunReceipt != null)
			{
				ThreadingUtil.Instance.CancelRunLater (refreshBalanceRunReceipt);
				refreshBalanceRunReceipt = null;
			}

			// Example: lastBalance 50, reply 50 schedules a retry after Delays[0]=3 with tries=1,
			// then 7, 10, 15, 25; after the fifth unchanged reply tries is 5 and polling stops. A
			// reply of 60 at any point is stored and ends it.
			if (balance != lastBalance)
			{
				lastBalance = balance;
				return; // got a good response
			}

			if (tries < Delays.Length) // stop retrying once all delays are used up
				refreshBalanceRunReceipt = ThreadingUtil.Instance.RunLater (Tapjoy.GetCurrencyBalance, Delays[tries++]);
		}
	}
}
