// The engine stand-in: Unity Ads, a plain ad service stand-in. Every zone is ready unless the host
// or a test says otherwise; Show records the zone and answers at once with NextResult (a video
// watched to the end, Finished, unless set otherwise).
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		/// <summary>Zones shown, in order.</summary>
		public static readonly List<string> Shown = new List<string>();
		public static bool Ready = true;
		public static ShowResult NextResult = ShowResult.Finished;

		public static bool IsReady(string placementId)
		{
			return Ready;
		}

		public static void Show(string placementId, ShowOptions showOptions)
		{
			Shown.Add(placementId);
			if (showOptions != null && showOptions.resultCallback != null)
				showOptions.resultCallback(Ready ? NextResult : ShowResult.Failed);
		}
	}
}
