/*
 * Shows a store error dialog when a deferred purchase fails, then passes every state on to the
 * base handler.
 */
using System;
using Rebar;
using Rebar.Config;
using UnityEngine;

public class ObleViaPurchaseResultDeferred : PurchaseResultDeferred 
{
	protected override void HandleResult(DeferredPurchaseResultState state)
	{
		if (state == DeferredPurchaseResultState.Failure) {
			if (!string.IsNullOrEmpty(ErrorMessage)) {
				// The "unknown error" text, in any letter case, is replaced with a hint to check
				// the connection; an empty message gets a generic retry text.
				if(ErrorMessage.Equals("unknown error", StringComparison.OrdinalIgnoreCase))
				{
					ErrorMessage = "Check Internet Connection";
				}
				MessageQueue.SystemMessages.QueueMessage(new DialogMessage(ErrorMessage, "Store Error", "OK", null));
			} else {
				MessageQueue.SystemMessages.QueueMessage(new DialogMessage("Error trying to complete purchase. Try again later.", "Store Error", "OK", null));
			}
		}
		base.HandleResult(state);
	}
}
