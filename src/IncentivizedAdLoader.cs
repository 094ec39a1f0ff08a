/*
 * Loads and shows a rewarded ad behind a waiting dialog and reports a single result to the caller.
 * The dialog and the ad request start together. Whichever path finishes first sets
 * CallbackDelivered, so the callback runs at most once. A dialog result cancels the ad and reports
 * Canceled, while an ad result is reported and the dialog is dismissed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Easyception;
using Rebar;
using Rebar.Config;
using Rebar.RebarUI;
using Rebar.Sauron;

public class IncentivizedAdLoader
{
	bool CallbackDelivered;
	WaitDialog Dialog;
	Action<IncentivizedAdResult> Callback;
	string AdPoint;

	public IncentivizedAdLoader(string adPoint, Action<IncentivizedAdResult> callback)
	{
		this.AdPoint = adPoint;
		this.Callback = callback;
	}

	public static void LoadAndShowIncentivizedInterstitial(string adPoint, Action<IncentivizedAdResult> callback)
	{
		IncentivizedAdLoader loader = new IncentivizedAdLoader(adPoint, callback);
		loader.LoadAndShowIncentivizedInterstitial();
	}

	public void LoadAndShowIncentivizedInterstitial()
	{
		ShowWaitingDialog();
		ActuallyLoadAndShowIncentivizedInterstitial();
	}

	void ShowWaitingDialog()
	{
		MessageQueue.GameMessages.QueueMessage(new ScenePrefabDialogMessage("WaitDialog", (GameObject go)=>
        {
            this.Dialog = go.GetComponent<WaitDialog>();
            this.Dialog.Title = "LOADING...";
            this.Dialog.Message = "Please be patient...";
            // The dialog can be created after the ad has already finished. In that case it is
            // dismissed on a later tick instead of lingering.
            if(this.CallbackDelivered)
                Rebar.Util.ThreadingUtil.Instance.RunLater(this.Dialog.Dismiss);
        }), (MessageQueue.MessageResult result)=>
        {
            this.Dialog = null;
            AdManager.Instance.CancelLoadAndShowIncentivizedInterstitial(AdPoint);
            // The flag check means a real ad result that arrived first is not followed by a
            // Canceled report.
            if(this.Callback != null && !CallbackDelivered) 
            {
                this.CallbackDelivered = true;
                this.Callback(IncentivizedAdResult.Canceled);
            }
        });
    }

	void ActuallyLoadAndShowIncentivizedInterstitial()
	{
		AdManager.Instance.LoadAndShowIncentivizedInterstitial(CurrencyType.Premium, AdPoint, (IncentivizedAdResult result)=>
    	{
			if(this.Callback != null && !CallbackDelivered)
			{
				this.CallbackDelivered = true;
				this.Callback(result);
			}
			// This flag is set even when there is no callback, so a dialog created later still
			// dismisses itself.
			this.CallbackDelivered = true;
        	if(this.Dialog != null)
         	   this.Dialog.Dismiss();
    	});
	}
}
