namespace Rebar.Util
{
	public enum LevelDownloadStatus
	{
		NotStarted,
		Downloading,
		Success,
		Failed,
		Canceled,
		NotDownloading
	}

	/// <summary>
	/// When a level that is not on the device may be downloaded.
	/// </summary>
	public enum LevelDownloadAllowance
	{
		Never,
		WifiOnly,
		Always
	}
}
