using System;
using Rebar.Saving;

namespace Rebar.Config
{
	/// <summary>
	/// The outcome of StoreItem.Purchase. The caller hands in what to do on each outcome; the result
	/// calls the one that applies, at once or when a deferred purchase finishes.
	/// </summary>
	public interface IPurchaseResult
	{
		void HandlePurchaseResult( ISaveGameBase saveGame,
		                           Action onSuccess = null, Action onFailure = null, Action onCancel = null,
		                           Func<bool> returnToPointOfPurchase = null );
	}

	public enum DeferredPurchaseResultState
	{
		Success,
		Cancel,
		Failure,
	}

	/// <summary>
	/// A purchase that ends later, when the store answers.
	/// </summary>
	public interface IDeferredPurchaseResult : IPurchaseResult
	{
		void Finish( DeferredPurchaseResultState state, string errorMessage = null );
	}
}
