using Rebar.Util;
using Rebar.Analytics;

namespace Rebar.Sauron
{
	public partial class Sauron
	{
		/// <summary>
		/// Starts analytics, ads and social services, then tells everyone the configuration is
		/// loaded.
		/// </summary>
		partial void StartServices()
		{
			AnalyticsManager.Initialize();
			AdManager.Initialize();
			SocialManager.Initialize();

			NotificationCenter.DefaultCenter.PostNotification(ConfigurationLoadedNotification, this);
		}
	}
}
