/*
 * Wraps a ConcreteAd created in interstitial mode behind the InterstitialAdAdapter base, turning
 * the ad's load, show, close and click events into the matching base reporting calls. The unit ID
 * is read from the config's "adPoint" entry, falling back to the AdPoint's name. LoadAd and
 * ShowInterstitial pass straight through to RequestAd and Show. The display settings are static
 * and shared by every instance, so SetupAdPoint should run before any ad is shown; otherwise Show
 * gets a null sorting layer name, an empty layer mask and a null parent.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Sauron
{
	public class ConcreteInterstitialAdapter : InterstitialAdAdapter
	{
		/// <summary>
		/// Shared by all instances and written only by SetupAdPoint; ShowInterstitial reads them at
		/// show time, so later calls to SetupAdPoint affect every adapter's next show.
		/// </summary>
		public static string SortingLayerName;
		public static LayerMask GameObjectLayer;
		public static Transform AdParent;

		private ConcreteAd ad;
		
		public ConcreteInterstitialAdapter(Dictionary<string, object> config, AdPoint adPoint) : base (config)
		{
			// A missing key and an empty value are handled the same way, e.g. a config without
			// "adPoint" uses the AdPoint's name.
			string unitID = config.Get ("adPoint", string.Empty);
			if (string.IsNullOrEmpty (unitID))
			{
				unitID = adPoint.AdPointName;
			}

			// Handlers are attached once per adapter, in the constructor, so each event from this
			// ad reaches exactly this adapter.
			ad = new ConcreteAd(unitID, isInterstitial: true);
			ad.AdLoadSucceeded += HandleAdLoadSucceeded;
			ad.AdLoadFailed += HandleAdLoadFailed;
			ad.WillShow += HandleWillShow;
			ad.DidShow += HandleDidShow;
			ad.WillClose += HandleWillClose;
			ad.DidClose += HandleDidClose;
			ad.AdClicked += HandleAdClicked;
		}

		public static void SetupAdPoint(string sortingLayerName, LayerMask gameObjectLayer, Transform parent)
		{
			SortingLayerName = sortingLayerName;
			GameObjectLayer = gameObjectLayer;
			AdParent = parent;
		}

		void HandleAdLoadSucceeded (object sender, ConcreteAd.AdLoadEventArgs e)
		{
			LoadedAd ();
		}

		void HandleAdLoadFailed (object sender, ConcreteAd.AdLoadEventArgs e)
		{
			// Only this exact error text counts as no fill; any other text, including different
			// casing, is reported as MiscFail, and both cases are marked as not temporary.
			if (e.Error == "No available ad inventory")
				FailedToLoadAd (e.Error, isPossiblyTemporary: false, failureType: AdLoadFailureType.NotFilled);
			else
				FailedToLoadAd (e.Error, isPossiblyTemporary: false, failureType: AdLoadFailureType.MiscFail);
		}

		void HandleWillShow (object sender, EventArgs e)
		{
			WillShowModalView ();
		}

		void HandleDidShow (object sender, EventArgs e)
		{
			DidShowModalView ();
		}

		void HandleWillClose (object sender, EventArgs e)
		{
			WillHideModalView ();
		}

		void HandleDidClose (object sender, EventArgs e)
		{
			DidHideModalView ();
		}

		void HandleAdClicked (object sender, ConcreteAd.AdClickedEventArgs e)
		{
			AdClicked ();
		}

		/// <summary>
		/// Fixed identifiers: every instance reports the same Type and always the Promotional
		/// category.
		/// </summary>
		public override string Type { get { return "ConcreteAdInterstitial"; } }
		public override AnalyticsAdCategory CurrentAdCategory { get { return AnalyticsAdCategory.Promotional; } }
		
		/// <summary>
		/// Gets the ConcreteAd for this adapter
		/// </summary>
		/// <value>The ConcreteAd</value>
		public ConcreteAd Ad { get { return ad; } }

		internal override void LoadAd ()
		{
			ad.RequestAd ();
		}

		protected override void ShowInterstitial ()
		{
			// Anchors at (0,0) with z order 0; the layer mask is passed as its integer mask value.
			ad.Show(
				normalizedAnchorCoordinates: Vector2.zero,
				initialZOrder: 0,
				sortingLayerName: ConcreteInterstitialAdapter.SortingLayerName,
				gameObjectLayer: (int) ConcreteInterstitialAdapter.GameObjectLayer, 
				parent: ConcreteInterstitialAdapter.AdParent );
		}
	}
}
