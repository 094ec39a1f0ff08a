/*
 * Contract for an analytics backend: log events and purchases, report state.
 */
namespace Rebar.Analytics
{
    public interface IAnalytics
    {
        void LogEvent(EventParameters parameters);
        void LogTransaction(IAPPurchase purchase, IAPProduct product);
        AnalyticsState GetState();
    }
}
