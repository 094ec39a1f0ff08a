using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DeviceNotifications;
using Facebook.Unity;
using Prime31;
using Rebar;
using Rebar.Analytics;
using Rebar.Config;
using Rebar.Sauron;
using Rebar.Saving;
using Rebar.Util;
using TapjoyUnity;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

public class ServicesTests
{
	/// <summary>
	/// A new data folder; ApplicationUtils keeps the first one it is asked for, so that is forgotten.
	/// </summary>
	static string UseNewDataFolder(string name)
	{
		string dir = Path.Combine(Path.GetTempPath(), "services-" + name + "-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Engine.DataPath = dir;
		typeof(ApplicationUtils).GetField("path", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		return dir;
	}

	// An interstitial and rewarded videos show through AdManager on the ad stand-ins, and their
	// results reach the callers.
	[Fact]
	public void AdManagerShowsInterstitialsAndRewardedVideosAndReportsTheirResults()
	{
		Engine.Reset();
		var sauron = Sauron.Instance; // starts the ad manager
		var ads = AdManager.Instance;
		ads.EnsureInterstitialLoading("new_level");
		Assert.True(ads.IsInterstitialReady("new_level"));
		bool closed = false;
		ads.ShowInterstitial("new_level", () => closed = true, true, true);
		Assert.True(closed);

		var results = new List<IncentivizedAdResult>();
		ads.LoadAndShowIncentivizedInterstitial(CurrencyType.Premium, "gas_mulligan", results.Add);
		Advertisement.NextResult = ShowResult.Skipped;
		ads.LoadAndShowIncentivizedInterstitial(CurrencyType.Premium, "skip_challenge", results.Add);
		Advertisement.NextResult = ShowResult.Finished;
		Advertisement.Ready = false;
		ads.LoadAndShowIncentivizedInterstitial(CurrencyType.Premium, "ad_ribbon", results.Add);
		Engine.Seconds(31);
		Advertisement.Ready = true;
		Assert.Equal(new[] { IncentivizedAdResult.Completed, IncentivizedAdResult.NotCompleted, IncentivizedAdResult.ContentUnavailable }, results);
		Assert.Equal(3, Advertisement.Shown.Count);

		bool offersClosed = false;
		ads.EnsureInterstitialLoading("offerwall");
		ads.ShowInterstitial("offerwall", () => offersClosed = true, true, true);
		Assert.True(offersClosed);
		Assert.Contains("Offerwall", TJPlacement.Shown);
	}

	// A rewarded video that ends while another dialog is up takes its waiting dialog off the
	// queue, so the dialogs after it still show.
	[Fact]
	public void AVideoDoneBehindADialogLeavesNoWaitingDialog()
	{
		Engine.Reset();
		var sauron = Sauron.Instance; // starts the ad manager
		Dialog.InitializeWithDialogPrefab(Resources.Load<GameObject>("Dialog"));
		MessageQueue.GameMessages.Clear();
		new GameObject("Dialogs", typeof(RectTransform)).AddComponent<DialogRoot>();
		Engine.Frame();
		MessageQueue.GameMessages.QueueMessage(new DialogMessage("In front"));
		Advertisement.Ready = true;
		var results = new List<IncentivizedAdResult>();
		IncentivizedAdLoader.LoadAndShowIncentivizedInterstitial("ad_ribbon", results.Add);
		Engine.Seconds(1);
		Assert.Equal(new[] { IncentivizedAdResult.Completed }, results);

		UnityEngine.Object.FindObjectsOfType<Dialog>().First(d => !d.Dismissed).No();
		Engine.Seconds(1);
		Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<WaitDialog>(), d => !d.Dismissed);
		Assert.False(MessageQueue.GameMessages.HasQueuedMessages);
	}

	// Billing: a coin pack purchase the store did not sign is refused and marked as fraud (the
	// unpaid answer is StoreTests').
	[Fact]
	public void AnUnsignedCoinPackPurchaseIsRefused()
	{
		Engine.Reset();
		var packs = new InAppPurchaseDatabase(new List<object> { new Dictionary<string, object> { { "productID", "services.coins" } } });
		var coins = packs.Get("services.coins");
		Assert.Equal(InAppPurchaseValidity.Valid, coins.Validity);

		IAPCompletionEventArgs answer = null;
		Assert.True(coins.Purchase(a => answer = a));
		GoogleIABManager.DeliverPurchase(new GooglePurchase { productId = "services.coins", developerPayload = "consume", purchaseToken = new string('t', 120), originalJson = "{}", signature = "AAAA" });
		Assert.False(answer.Success);
		Assert.True(RequestParameters.Instance.IapFraud);
		packs.Unload();
	}

	// Facebook sign-in, profile picture, and sign-out with the save's reset.
	[Fact]
	public void FacebookSignsInFetchesPicturesAndSignsOut()
	{
		Engine.Reset();
		var facebook = IdentityProviderFacebook.Instance;
		IdentityProviderError? error = null;
		FB.CancelNextLogin = true;
		facebook.Login((p, e) => error = e);
		Assert.Equal(IdentityProviderError.UserCanceled, error);
		Assert.Equal(IdentityProvider.State.NotAuthenticated, facebook.AuthenticationState);

		facebook.Login((p, e) => error = e);
		Assert.Null(error);
		Assert.True(facebook.Authenticated);
		Assert.Equal(FB.LocalUserId, facebook.Identity);
		Assert.Equal(FB.LocalUserName, facebook.IdentityName);

		RawImage picture = null, friend = null;
		FacebookProfilePicture.GetPicture(p => picture = p);
		FacebookProfilePicture.FetchFacebookPicture("friend", 100, 100, p => friend = p);
		Assert.NotNull(picture.texture);
		Assert.NotNull(friend.texture);
		Assert.NotSame(picture, friend);

		// The sign-out and account-switch flows sign out through the save manager that linked the account;
		// the old game's messages go with the old game.
		UseNewDataFolder("facebook");
		var manager = new ObleViaSaveManager(false);
		manager.LinkAccount(facebook, null);
		Assert.Equal(FB.LocalUserId, manager.CurrentSaveGame.Identity.ID);
		MessageQueue.GameMessages.QueueMessage(new DialogMessage("From the old game"));
		manager.SignOutAndResetGame();
		Assert.Equal(IdentityProvider.State.NotAuthenticated, facebook.AuthenticationState);
		Assert.False(MessageQueue.GameMessages.HasQueuedMessages);
		FacebookProfilePicture.GetPicture(p => picture = p);
		Assert.Null(picture);
	}

	// Play Games signs the local player in; an achievement unlocks once.
	[Fact]
	public void PlayGamesSignsInAndUnlocksAnAchievementOnce()
	{
		Engine.Reset();
		PlayGameServices.Achievements.Add(new GPGAchievementMetadata { achievementId = "services-first-run", state = 1 });
		var unlocked = new List<string>();
		AchievementsManager.AchievementUnlocked += unlocked.Add;

		GameServices.Authenticate();
		Assert.True(GameServices.IsLoggedIn());
		Assert.True(AchievementsManager.UnlockAchievementOnce("services-first-run"));
		Assert.False(AchievementsManager.UnlockAchievementOnce("services-first-run"));
		Assert.Equal(new[] { "services-first-run" }, unlocked);
		AchievementsManager.AchievementUnlocked -= unlocked.Add;
	}

	// Pausing schedules the reminders for the current save; resuming cancels them.
	[Fact]
	public void PausingSchedulesLocalNotificationsAndResumingCancelsThem()
	{
		Engine.Reset();
		// Aragog makes its lifecycle receiver once, on first use; an earlier test's reset destroyed it.
		typeof(Aragog).GetMethod("InitializeAragogBehaviour", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Aragog.Instance, null);
		UseNewDataFolder("notes");
		new ObleViaSaveManager(false);
		var notes = new GameObject("Notifications").AddComponent<ObleViaLocalNotifications>();
		notes.SendMessage("DoInitialization");

		Engine.Pause(true);
		Assert.Contains(NotificationService.Scheduled, n => n.Body == "Hello? Hello?" && n.FireDate > DateTime.Now.AddHours(59));
		Assert.Contains(NotificationService.Scheduled, n => n.Body == "Play your first game!");
		Engine.Pause(false);
		Assert.Empty(NotificationService.Scheduled);
	}

	/// <summary>
	/// The funnel keeps what it sent (and whether it is complete) for the process; this starts a new
	/// player's funnel in a new data folder.
	/// </summary>
	static void StartNewFunnel(string name)
	{
		Engine.Reset();
		UseNewDataFolder(name);
		foreach (var field in new[] { "Complete", "SentEvents" })
		{
			typeof(UserFunnelLogger).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, field == "Complete" ? (object)false : null);
		}
		AnalyticsManager.Initialize();
	}

	// Funnel steps, with the skipped ones sent first, reach Unity Analytics and Facebook.
	[Fact]
	public void FunnelStepsReachAnalyticsWithTheirParameters()
	{
		StartNewFunnel("funnel");
		var names = new[] { "Funnel Loading", "Funnel Tutorial", "Funnel Menu" };
		UserFunnelLogger.SetUserFunnelOrder(new UserFunnelLogger.UserFunnelOrder { names[0], names[1], names[2] });

		UserFunnelLogger.ActivateFunnelEvent(names[2]);

		var sent = UnityEngine.Analytics.Analytics.CustomEvents.Where(e => names.Contains(e.Key)).ToList();
		Assert.Equal(names, sent.Select(e => e.Key));
		Assert.Equal(1, sent[0].Value["automatic"]);
		Assert.Equal(2, sent[1].Value["automatic"]);
		Assert.False(sent[2].Value.ContainsKey("automatic"));
		Assert.Equal(names, FB.LoggedAppEvents.Where(e => names.Contains(e.Name)).Select(e => e.Name));
		Assert.Equal("--complete", File.ReadAllText(Path.Combine(ApplicationUtils.PersistentDataPath, "sentFunnel.txt")));
	}

	// A listed tutorial's end is its funnel step; a save loaded in place of the current one that
	// has seen the sign-in prompt leaves the funnel.
	[Fact]
	public void TutorialsReachTheFunnelAndAReloadedSaveThatSawSignInLeavesIt()
	{
		StartNewFunnel("funnel-exit");
		UserFunnel.Initialize();
		NotificationCenter.DefaultCenter.PostNotification("TutorialEnded", null, new Dictionary<string, object> { { "tutorial", Tutorial.SledShopSleds } });
		var step = UnityEngine.Analytics.Analytics.CustomEvents.Last().Value;
		Assert.Equal("SledShopSleds", step["message"]);
		Assert.False(step.ContainsKey("automatic"));

		var manager = new ObleViaSaveManager(false);
		manager.CurrentSaveGame.Tutorials.SetHasSeenTutorial(Tutorial.SignIn);
		manager.SaveData(false, true);

		manager.LoadRecoveryData(manager.Backing.GetData(), true);
		Assert.Equal("New User Flow Exited", UnityEngine.Analytics.Analytics.CustomEvents.Last().Key);
	}

	// A run is recorded from game start to game over, with its score.
	[Fact]
	public void ARunIsRecordedWithItsScore()
	{
		Engine.Reset();
		var go = new GameObject("Recording");
		var recorder = go.AddComponent<RecordingController>();
		recorder.ReplayButton = go.AddComponent<Button>();
		Engine.Frame();

		NotificationCenter.DefaultCenter.PostNotification("GameSceneControllerGameStarted", null);
		Assert.True(Everyplay.IsRecording());
		NotificationCenter.DefaultCenter.PostNotification("GameSceneControllerGameOver", null, new Dictionary<string, object> { { "Score", 1234 }, { "IsHighScore", true } });

		var run = Everyplay.Recordings.Last();
		Assert.True(run.Finished);
		Assert.Equal(1234, run.Metadata["score"]);
		Assert.Equal(true, run.Metadata["wasHighScore"]);
		Assert.True(recorder.ReplayButton.interactable);
	}
}
