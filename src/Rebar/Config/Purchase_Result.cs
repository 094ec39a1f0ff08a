/*
 * Purchase outcomes are routed into the caller's callbacks. Success and failure call their
 * matching callback at once. The deferred result waits for both Finish and HandlePurchaseResult,
 * in either order, before it dispatches.
 */
using Rebar.Saving;
using System;

namespace Rebar.Config
{
	public class PurchaseResultSuccess : IPurchaseResult
	{
		public virtual void HandlePurchaseResult( ISaveGameBase saveGame,
		                                  Action onSuccess = null, Action onFailure = null, Action onCancel = null,
		                                  Func<bool> returnToPointOfPurchase = null )
		{
			if( onSuccess != null )
				onSuccess();
		}
	}

	public class PurchaseResultFailure : IPurchaseResult
	{
		public virtual void HandlePurchaseResult( ISaveGameBase saveGame,
		                                  Action onSuccess, Action onFailure, Action onCancel,
		                                  Func<bool> returnToPointOfPurchase ) // Users should never return from a place of failure
		{
			if( onFailure != null )
				onFailure();
		}
	}

	public class PurchaseResultDeferred : IDeferredPurchaseResult
	{
		protected Action OnSuccess;
		protected Action OnFailure;
		protected Action OnCancel;

		protected bool Finished;

		protected DeferredPurchaseResultState State;
		protected bool HandleCalled;

		protected string ErrorMessage;

		/// <summary>
		/// If HandlePurchaseResult has already run, the stored callbacks fire now; otherwise the
		/// state is kept so that HandlePurchaseResult can dispatch it later.
		/// </summary>
		public void Finish( DeferredPurchaseResultState state, string errorMessage = null)
		{
			ErrorMessage = errorMessage;

			if( HandleCalled )
				HandleResult( state );
			else
			{
				Finished = true;
				State = state;
			}
		}

		public virtual void HandlePurchaseResult( ISaveGameBase saveGame,
		                                  Action onSuccess = null, Action onFailure = null, Action onCancel = null,
		                                  Func<bool> returnToPointOfPurchase = null )
		{
			// Callbacks are stored before checking Finished, so HandleResult sees them when it
			// runs immediately.
			OnSuccess = onSuccess;
			OnFailure = onFailure;
			OnCancel = onCancel;

			if( Finished )
				HandleResult( State );
			else
				HandleCalled = true;
		}
	

		/// <summary>
		/// A Cancel with no cancel callback falls through to OnFailure, and so does any state other
		/// than Success or Cancel.
		/// </summary>
		protected virtual void HandleResult( DeferredPurchaseResultState state )
		{
			if( state == DeferredPurchaseResultState.Success )
			{
				if( OnSuccess != null )
					OnSuccess();
			}
			else if( state == DeferredPurchaseResultState.Cancel && OnCancel != null )
			{
				OnCancel();
			}
			else
			{
				if( OnFailure != null )
					OnFailure();
			}
		}
	}
}
