/*
 * Builds purchase outcomes: success, shortage failure, invalid and deferred.
 */
namespace Rebar.Config
{
    public interface IPurchaseResultFactory
    {
        IPurchaseResult CreateSuccessPurchaseResult();
        /// <summary>
        /// Carries the lacking currency, missing amount and source.
        /// </summary>
        IPurchaseResult CreateFailurePurchaseResult(CurrencyType type, int shortage, string source); // not enough
        IPurchaseResult CreateInvalidPurchaseResult();
        IDeferredPurchaseResult CreateDeferredPurchaseResult();
    }
}
