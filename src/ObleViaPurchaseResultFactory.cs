/*
 * Purchase result factory that substitutes the game's own handlers for insufficient funds and
 * deferred purchases.
 */
using UnityEngine;
using Rebar.Config;

public class ObleViaPurchaseResultFactory : DefaultPurchaseResultFactory 
{
	public override IPurchaseResult CreateFailurePurchaseResult(CurrencyType type, int shortage, string source)
	{
		return new ObleViaPurchaseResultInsufficientFunds(type, shortage, source);
	}

	public override IDeferredPurchaseResult CreateDeferredPurchaseResult()
	{
		return new ObleViaPurchaseResultDeferred();
	}
}
