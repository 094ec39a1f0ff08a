using System;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Sauron
{
	/// <summary>
	/// A named place in the game where ads show. Its adapters come, in order, from the app
	/// configuration: adPoints.&lt;name&gt;.configs.&lt;index&gt; (each with a "type" and the
	/// network's settings).
	/// </summary>
	public abstract class AdPoint
	{
		public string AdPointName { get; private set; }

		/// <summary>
		/// The promotional content shown, when the network names it (0 and null otherwise).
		/// </summary>
		public int AdContentID { get; protected set; }
		public string AdContentName { get; protected set; }

		protected List<Dictionary<string, object>> AdapterConfigs { get; private set; }

		protected AdPoint(string adPointName)
		{
			AdPointName = adPointName;
			ReadAdapterConfigs();
		}

		private void ReadAdapterConfigs()
		{
			AdapterConfigs = new List<Dictionary<string, object>>();
			var config = Sauron.Instance.GetConfig(false);
			if (config == null)
			{
				return;
			}
			var configs = config.GetChildDictionary(new string[] { "adPoints", AdPointName, "configs" });
			if (configs == null)
			{
				return;
			}
			var keys = new List<string>(configs.Keys);
			keys.Sort((a, b) => IndexOf(a).CompareTo(IndexOf(b)));
			foreach (var key in keys)
			{
				var adapterConfig = configs.Get(key, (Dictionary<string, object>)null);
				if (adapterConfig != null)
				{
					AdapterConfigs.Add(adapterConfig);
				}
			}
		}

		private static int IndexOf(string key)
		{
			int index;
			return int.TryParse(key, out index) ? index : int.MaxValue;
		}

		/// <summary>
		/// The adapter for one of AdapterConfigs, or null when its type is unknown.
		/// </summary>
		protected AdAdapter GetAdapter(Dictionary<string, object> adapterConfig)
		{
			return AdManager.Instance.GetAdapter(this, adapterConfig.Get("type", string.Empty), adapterConfig);
		}

		internal virtual void AppConfigRefreshed()
		{
			ReadAdapterConfigs();
		}

		internal virtual void HandleOnApplicationPauseEvent(bool paused)
		{
		}

		internal abstract void AdapterLoaded(AdAdapter adapter);
		internal abstract void AdapterFailed(AdAdapter adapter);
		internal abstract void AdapterDidHide(AdAdapter adapter);

		internal virtual void AdapterCompletedIncentivizedAction(AdAdapter adapter)
		{
		}
	}

	public class InterstitialAdPointStatus
	{
		public string AdPointName { get; private set; }
		public bool Incentivized { get; private set; }
		public InterstitialAdPoint.State State { get; private set; }
		/// <summary>
		/// Type of the adapter loading, holding or showing the ad; null when there is none.
		/// </summary>
		public string AdapterType { get; private set; }

		internal InterstitialAdPointStatus(string adPointName, bool incentivized, InterstitialAdPoint.State state, string adapterType)
		{
			AdPointName = adPointName;
			Incentivized = incentivized;
			State = state;
			AdapterType = adapterType;
		}
	}

	/// <summary>
	/// A full-screen ad point. It tries its adapters in order until one loads an ad, holds that ad
	/// until shown, and tells AdManager when an ad arrives, fails to arrive, completes its
	/// incentivized action, or closes.
	/// </summary>
	public class InterstitialAdPoint : AdPoint
	{
		public enum State
		{
			Idle,
			Loading,
			Loaded,
			Failed,
			Showing
		}

		public bool Incentivized { get; private set; }

		private State state = State.Idle;
		private int nextConfigIndex;
		private AdAdapter currentAdapter;
		private Action runWhenDone;

		public InterstitialAdPoint(string adPointName, bool incentivized) : base(adPointName)
		{
			Incentivized = incentivized;
		}

		public bool IsInterstitialAdReady()
		{
			// A shared adapter's ad may have been shown by another ad point.
			if (state == State.Loaded && !currentAdapter.IsLoaded)
			{
				state = State.Idle;
				currentAdapter = null;
			}
			return state == State.Loaded;
		}

		/// <summary>
		/// Starts loading unless an ad is loading, loaded or on screen.
		/// </summary>
		public void RequestInterstitialAd()
		{
			if (state == State.Loading || state == State.Showing || IsInterstitialAdReady())
			{
				return;
			}
			nextConfigIndex = 0;
			TryNextAdapter();
		}

		private void TryNextAdapter()
		{
			while (nextConfigIndex < AdapterConfigs.Count)
			{
				var adapter = GetAdapter(AdapterConfigs[nextConfigIndex++]);
				if (adapter != null)
				{
					state = State.Loading;
					currentAdapter = adapter;
					adapter.RequestAd(this);
					return;
				}
			}
			state = State.Failed;
			currentAdapter = null;
			AdManager.Instance.AdFailedToLoadAd(this);
		}

		/// <summary>
		/// Shows the loaded ad; runWhenDone runs when it closes, or at once when no ad is loaded.
		/// </summary>
		public void ShowInterstitialAd(Action runWhenDone)
		{
			if (!IsInterstitialAdReady())
			{
				if (runWhenDone != null)
				{
					runWhenDone();
				}
				return;
			}
			this.runWhenDone = runWhenDone;
			state = State.Showing;
			currentAdapter.Show(this);
		}

		public InterstitialAdPointStatus GetStatus()
		{
			IsInterstitialAdReady();
			return new InterstitialAdPointStatus(AdPointName, Incentivized, state, currentAdapter != null ? currentAdapter.Type : null);
		}

		internal override void AdapterLoaded(AdAdapter adapter)
		{
			if (state != State.Loading || adapter != currentAdapter)
			{
				return;
			}
			state = State.Loaded;
			AdManager.Instance.AdDidReceiveAd(this);
		}

		internal override void AdapterFailed(AdAdapter adapter)
		{
			if (state != State.Loading || adapter != currentAdapter)
			{
				return;
			}
			TryNextAdapter();
		}

		internal override void AdapterDidHide(AdAdapter adapter)
		{
			if (state != State.Showing || adapter != currentAdapter)
			{
				return;
			}
			state = State.Idle;
			currentAdapter = null;
			var done = runWhenDone;
			runWhenDone = null;
			AdManager.Instance.AdDidHideModal(this);
			if (done != null)
			{
				done();
			}
		}

		internal override void AdapterCompletedIncentivizedAction(AdAdapter adapter)
		{
			AdManager.Instance.AdDidCompleteIncentivizedAction(this);
		}

		internal override void AppConfigRefreshed()
		{
			base.AppConfigRefreshed();
			if (state == State.Failed)
			{
				RequestInterstitialAd();
			}
		}

		/// <summary>
		/// A load that failed is tried again when the app comes back.
		/// </summary>
		internal override void HandleOnApplicationPauseEvent(bool paused)
		{
			if (!paused && state == State.Failed)
			{
				RequestInterstitialAd();
			}
		}
	}

	/// <summary>
	/// A banner ad point. It loads a banner from its first adapter that loads one.
	/// </summary>
	public class BannerAdPoint : AdPoint
	{
		public int MaxBannerWidth { get; private set; }
		public int MaxBannerHeight { get; private set; }

		public bool IsBannerLoaded { get; private set; }

		private int nextConfigIndex;
		private AdAdapter currentAdapter;

		public BannerAdPoint(string adPointName, int maxBannerWidth, int maxBannerHeight) : base(adPointName)
		{
			MaxBannerWidth = maxBannerWidth;
			MaxBannerHeight = maxBannerHeight;
			RequestBanner();
		}

		private void RequestBanner()
		{
			IsBannerLoaded = false;
			nextConfigIndex = 0;
			TryNextAdapter();
		}

		private void TryNextAdapter()
		{
			currentAdapter = null;
			while (nextConfigIndex < AdapterConfigs.Count)
			{
				var adapter = GetAdapter(AdapterConfigs[nextConfigIndex++]);
				if (adapter != null)
				{
					currentAdapter = adapter;
					adapter.RequestAd(this);
					return;
				}
			}
		}

		internal override void AdapterLoaded(AdAdapter adapter)
		{
			if (adapter == currentAdapter)
			{
				IsBannerLoaded = true;
			}
		}

		internal override void AdapterFailed(AdAdapter adapter)
		{
			if (adapter == currentAdapter)
			{
				TryNextAdapter();
			}
		}

		internal override void AdapterDidHide(AdAdapter adapter)
		{
		}

		internal override void AppConfigRefreshed()
		{
			base.AppConfigRefreshed();
			if (!IsBannerLoaded)
			{
				RequestBanner();
			}
		}
	}
}
