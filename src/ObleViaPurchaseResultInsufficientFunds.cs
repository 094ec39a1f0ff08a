/*
 * Handles a purchase that failed for lack of currency by telling the player, and offers the coin
 * store when a ScreenRoot exists.
 */
using System;
using Rebar;
using Rebar.Config;
using UnityEngine;

public class ObleViaPurchaseResultInsufficientFunds : IPurchaseResult 
{
	public readonly int Shortage;
	public readonly string Source;

	/// <summary>
	/// The currency type is accepted but not stored.
	/// </summary>
	public ObleViaPurchaseResultInsufficientFunds(CurrencyType type, int shortage, string source)
	{
		Shortage = shortage;
		Source = source;
	}

	public void HandlePurchaseResult(Rebar.Saving.ISaveGameBase game, System.Action ignore=null, System.Action onFailure=null, System.Action ignore2=null, Func<bool> returnToPointOfPurchase=null)
	{
		var root = UnityEngine.Object.FindObjectOfType<ScreenRoot>();
		// Without a ScreenRoot the coin store cannot be opened, so only a plain alert is queued.
		if(root == null)
		{
			MessageQueue.GameMessages.QueueAlert("You don't have enough Cat Cash.");
		}
		else
		{
			MessageQueue.MessageCallback displayCoinStore = delegate(MessageQueue.MessageResult r) 
			{
				if(r.Result == DialogResult.Yes)
				{
					root.OpenCoinStore("NotEnoughCatCashDialog");
				}
			};
			MessageQueue.GameMessages.QueueMessage("You don't have enough Cat Cash. Would you like to get more?", "Alert", displayCoinStore, "YES", "NO");
		}
				
		// onFailure runs right after the message is queued, not after the player answers; the
		// other callbacks are never invoked.
		if(onFailure != null)
		{
			onFailure();
		}
	}
}
