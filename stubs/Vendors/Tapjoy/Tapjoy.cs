// Stand-in for the Tapjoy Unity SDK (TapjoyUnity.Tapjoy and TJPlacement). Connecting succeeds at once;
// a placement's content request succeeds and its content is ready at once; showing content shows it and
// the player closes it straight away (no offer is completed, so no video-complete event). The currency
// balance is kept in memory and answered on request; it starts at what the offer-wall server would hold
// for the player (env TAPJOY_BALANCE, else 0).
using System;
using System.Collections.Generic;

namespace TapjoyUnity
{
	public static class Tapjoy
	{
		public delegate void OnVideoCompleteHandler();
		public delegate void OnGetCurrencyBalanceResponseHandler(string currencyName, int balance);

		public static event OnVideoCompleteHandler OnVideoComplete;
		public static event OnGetCurrencyBalanceResponseHandler OnGetCurrencyBalanceResponse;

		public static string CurrencyName = "currency";
		public static int CurrencyBalance = int.TryParse(Environment.GetEnvironmentVariable("TAPJOY_BALANCE"), out int balance) ? balance : 0;

		public static bool IsConnected { get; private set; }

		public static bool Connect()
		{
			IsConnected = true;
			return true;
		}

		public static void GetCurrencyBalance()
		{
			if (IsConnected && OnGetCurrencyBalanceResponse != null)
				OnGetCurrencyBalanceResponse(CurrencyName, CurrencyBalance);
		}
	}

	public class TJPlacement
	{
		public delegate void OnRequestSuccessHandler(TJPlacement placement);
		public delegate void OnRequestFailureHandler(TJPlacement placement, string error);
		public delegate void OnContentReadyHandler(TJPlacement placement);
		public delegate void OnContentShowHandler(TJPlacement placement);
		public delegate void OnContentDismissHandler(TJPlacement placement);

		public static event OnRequestSuccessHandler OnRequestSuccess;
		public static event OnRequestFailureHandler OnRequestFailure;
		public static event OnContentReadyHandler OnContentReady;
		public static event OnContentShowHandler OnContentShow;
		public static event OnContentDismissHandler OnContentDismiss;

		/// <summary>Names of the placements whose content was shown, in order.</summary>
		public static readonly List<string> Shown = new List<string>();

		readonly string name;
		bool contentReady;

		TJPlacement(string name)
		{
			this.name = name;
		}

		public static TJPlacement CreatePlacement(string eventName)
		{
			return new TJPlacement(eventName);
		}

		public string GetName()
		{
			return name;
		}

		public void RequestContent()
		{
			if (!Tapjoy.IsConnected)
			{
				if (OnRequestFailure != null) OnRequestFailure(this, "Tapjoy is not connected");
				return;
			}
			contentReady = true;
			if (OnRequestSuccess != null) OnRequestSuccess(this);
			if (OnContentReady != null) OnContentReady(this);
		}

		public bool IsContentReady()
		{
			return contentReady;
		}

		public bool IsContentAvailable()
		{
			return contentReady;
		}

		public void ShowContent()
		{
			if (!contentReady)
				return;
			contentReady = false;
			Shown.Add(name);
			if (OnContentShow != null) OnContentShow(this);
			if (OnContentDismiss != null) OnContentDismiss(this);
		}
	}
}
