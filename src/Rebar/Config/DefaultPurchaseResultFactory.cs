namespace Rebar.Config
{
	/// <summary>
	/// Plain results with no dialogs; games override the ones they show.
	/// </summary>
	public class DefaultPurchaseResultFactory : IPurchaseResultFactory
	{
		public virtual IPurchaseResult CreateSuccessPurchaseResult()
		{
			return new PurchaseResultSuccess();
		}

		public virtual IPurchaseResult CreateFailurePurchaseResult( CurrencyType type, int shortage, string source )
		{
			return new PurchaseResultFailure();
		}

		public virtual IPurchaseResult CreateInvalidPurchaseResult()
		{
			return new PurchaseResultFailure();
		}

		public virtual IDeferredPurchaseResult CreateDeferredPurchaseResult()
		{
			return new PurchaseResultDeferred();
		}
	}
}
