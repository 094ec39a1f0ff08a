/*
 * Bit flags for analytics destinations: Unity 1, Google 2, Facebook 4, so UnityGoogle is 3 and All
 * is 7.
 */
namespace Rebar.Analytics
{
    public enum AnalyticsTarget
    {
        None = 0,
        Unity = 1,
        Google = 2,
        UnityGoogle = Unity | Google,
        Facebook = 4,
        UnityFacebook = Unity | Facebook,
        GoogleFacebook = Google | Facebook,
        All = Unity | Google | Facebook,
    }
}
