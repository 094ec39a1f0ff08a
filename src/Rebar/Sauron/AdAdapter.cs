using System;
using System.Collections.Generic;
using Rebar.Util;
using Rebar.Analytics;

namespace Rebar.Sauron
{
	/// <summary>
	/// Base of every ad network adapter. An adapter loads one ad at a time for the ad points that
	/// asked for it, shows it for one ad point, and reports each step to that ad point and to
	/// analytics. Subclasses call the protected methods from their network's callbacks.
	/// </summary>
	public abstract class AdAdapter
	{
		/// <summary>
		/// Set by subclasses when their network has answered a load; BeginListeningForAdsLoading
		/// fails the load if nothing answered in time.
		/// </summary>
		protected bool notified;

		private readonly List<AdPoint> waitingAdPoints = new List<AdPoint>();
		private AdPoint showingAdPoint;
		private bool loading;
		private bool loaded;

		protected AdAdapter(Dictionary<string, object> config)
		{
		}

		public abstract string Type { get; }

		public virtual AnalyticsAdCategory CurrentAdCategory { get { return AnalyticsAdCategory.Interstitial; } }

		internal abstract void LoadAd();

		internal bool IsLoaded { get { return loaded; } }

		/// <summary>
		/// The ad point being shown to, else the last one that asked for an ad.
		/// </summary>
		protected AdPoint CurrentAdPoint
		{
			get
			{
				if (showingAdPoint != null)
				{
					return showingAdPoint;
				}
				return waitingAdPoints.Count > 0 ? waitingAdPoints[waitingAdPoints.Count - 1] : null;
			}
		}

		/// <summary>
		/// A loaded ad is reported at once; otherwise the ad point waits for the load under way or
		/// starts one.
		/// </summary>
		internal void RequestAd(AdPoint adPoint)
		{
			if (loaded)
			{
				adPoint.AdapterLoaded(this);
				return;
			}
			if (!waitingAdPoints.Contains(adPoint))
			{
				waitingAdPoints.Add(adPoint);
			}
			if (loading)
			{
				return;
			}
			loading = true;
			RebarAnalyticsEvents.AdRequested(Type);
			LoadAd();
		}

		internal void Show(AdPoint adPoint)
		{
			showingAdPoint = adPoint;
			loaded = false;
			ShowAd();
		}

		protected abstract void ShowAd();

		protected void LoadedAd()
		{
			loading = false;
			loaded = true;
			RebarAnalyticsEvents.AdFilled(Type);
			foreach (var adPoint in TakeWaitingAdPoints())
			{
				adPoint.AdapterLoaded(this);
			}
		}

		protected void FailedToLoadAd(string errorMessage, bool isPossiblyTemporary, AdLoadFailureType failureType = AdLoadFailureType.MiscFail)
		{
			loading = false;
			loaded = false;
			if (failureType == AdLoadFailureType.NotFilled)
			{
				RebarAnalyticsEvents.AdNotFilled(Type, errorMessage);
			}
			else
			{
				RebarAnalyticsEvents.AdRequestFailed(Type, errorMessage);
			}
			foreach (var adPoint in TakeWaitingAdPoints())
			{
				adPoint.AdapterFailed(this);
			}
		}

		private List<AdPoint> TakeWaitingAdPoints()
		{
			var adPoints = new List<AdPoint>(waitingAdPoints);
			waitingAdPoints.Clear();
			return adPoints;
		}

		protected void WillShowModalView()
		{
		}

		protected void DidShowModalView()
		{
			if (showingAdPoint != null)
			{
				RebarAnalyticsEvents.AdDisplayed(showingAdPoint, Type, CurrentAdCategory);
			}
		}

		protected void WillHideModalView()
		{
		}

		/// <summary>
		/// Only the first hide after a show is passed on.
		/// </summary>
		protected void DidHideModalView()
		{
			var adPoint = showingAdPoint;
			showingAdPoint = null;
			if (adPoint != null)
			{
				adPoint.AdapterDidHide(this);
			}
		}

		protected void AdClicked()
		{
			if (showingAdPoint != null)
			{
				RebarAnalyticsEvents.AdClicked(showingAdPoint, Type, CurrentAdCategory);
			}
		}

		protected void IncentivizedActionCompleted()
		{
			if (showingAdPoint != null)
			{
				showingAdPoint.AdapterCompletedIncentivizedAction(this);
			}
		}

		/// <summary>
		/// Fails the load under way if the network has not answered (notified) within the given
		/// seconds.
		/// </summary>
		protected void BeginListeningForAdsLoading(float seconds)
		{
			notified = false;
			ThreadingUtil.Instance.RunLater(() =>
			{
				if (!notified && loading)
				{
					FailedToLoadAd("No answer from " + Type + " after " + seconds + " seconds", true, AdLoadFailureType.NotFilled);
				}
			}, seconds);
		}
	}

	/// <summary>
	/// An adapter for full-screen ads. Its category is Incentivized while it serves an
	/// incentivized ad point.
	/// </summary>
	public abstract class InterstitialAdAdapter : AdAdapter
	{
		protected InterstitialAdAdapter(Dictionary<string, object> config) : base(config)
		{
		}

		public override AnalyticsAdCategory CurrentAdCategory
		{
			get
			{
				var adPoint = CurrentAdPoint as InterstitialAdPoint;
				return (adPoint != null && adPoint.Incentivized) ? AnalyticsAdCategory.Incentivized : AnalyticsAdCategory.Interstitial;
			}
		}

		protected abstract void ShowInterstitial();

		protected override void ShowAd()
		{
			ShowInterstitial();
		}
	}

	/// <summary>
	/// An adapter for banners, which are loaded but not shown full-screen.
	/// </summary>
	public abstract class BannerAdAdapter : AdAdapter
	{
		protected BannerAdAdapter(Dictionary<string, object> config) : base(config)
		{
		}

		public override AnalyticsAdCategory CurrentAdCategory { get { return AnalyticsAdCategory.Banner; } }

		protected override void ShowAd()
		{
		}
	}
}
