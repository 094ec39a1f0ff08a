/*
 * Uninitialized makes AnalyticsManager queue calls; Running sends them on.
 */
namespace Rebar.Analytics
{
    public enum AnalyticsState
    {
        Uninitialized,
        Running,
    }
}
