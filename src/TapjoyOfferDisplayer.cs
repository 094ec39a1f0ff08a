/*
 * Ties a button to the offerwall interstitial: Start requests a load and shows a loading label,
 * Update polls readiness and toggles label and button on change, and ShowOffers shows the ad or
 * asks for it again.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar;
using Rebar.Common;
using Rebar.Experiments;
using Rebar.Sauron;
using Rebar.Utils;

public class TapjoyOfferDisplayer : MonoBehaviour {

	public const string OfferwallAdPoint = "offerwall";

	public Button OpenOffersButton;
	public Text OpenOffersText;

	private string loadingString = "Loading...";
	private bool loaded = false;
	private string loadedString;

	void Start(){
		// Keeps the scene's label text so it can be restored once the ad is ready.
		loadedString = OpenOffersText.text;
		AdManager.Instance.EnsureInterstitialLoading( OfferwallAdPoint );
		OpenOffersText.text = loadingString;
		OpenOffersButton.interactable = false;
	}

	void Update(){
		bool loadedNow = AdManager.Instance.IsInterstitialReady( OfferwallAdPoint );

		if( loaded != loadedNow ){
			// The UI is rewritten only when readiness changes, not every frame.
			OpenOffersButton.interactable = loaded = loadedNow;

			if( loaded ){
				OpenOffersText.text = loadedString;
			}else{
				OpenOffersText.text = loadingString;
			}
		}
	}

	public void ShowOffers(){
		if( AdManager.Instance.IsInterstitialReady( OfferwallAdPoint ) ){
			// The callback requests another load, so Update can later re-enable the button.
			AdManager.Instance.ShowInterstitial( 
				OfferwallAdPoint, 
				delegate(){ AdManager.Instance.EnsureInterstitialLoading( OfferwallAdPoint ); },
				true,
				true );
		}else{
			AdManager.Instance.EnsureInterstitialLoading( OfferwallAdPoint );
		}
	}

}
