using System;

namespace Rebar.Saving
{
	/// <summary>
	/// Written with each save: which app version wrote it, the oldest app version that may read it,
	/// and when it was written.
	/// </summary>
	[Serializable]
	public class Metadata
	{
		public int AppVersion;
		public int MinAppVersion;
		public DateTime SaveDate;

		public Metadata(int appVersion, int minAppVersion, DateTime saveDate)
		{
			AppVersion = appVersion;
			MinAppVersion = minAppVersion;
			SaveDate = saveDate;
		}

		private Metadata()
		{
		}
	}
}
