using System;
using Rebar.Sauron;

/// <summary>
/// The last offer when no rewarded video can be had: the player may watch a plain interstitial
/// instead. The callback gets true once the ad has been watched, false when it is refused or
/// none is ready.
/// </summary>
public static class StaticAdDialog
{
	public const string AdPointName = "static_ad";

	public static void ShowStaticAd(SaveGame saveGame, Action<bool> callback)
	{
		var ads = AdManager.Instance;
		if (ads == null || !ads.IsInterstitialReady(AdPointName))
		{
			if (ads != null)
			{
				ads.EnsureInterstitialLoading(AdPointName);
			}
			callback(false);
			return;
		}
		MessageQueue.GameMessages.QueueMessage("Watch a short ad instead?", "Video Unavailable", result =>
		{
			if (result.Result == DialogResult.Yes)
			{
				ads.ShowInterstitial(AdPointName, () => callback(true), true);
			}
			else
			{
				callback(false);
			}
		}, "YES", "NO");
	}
}
