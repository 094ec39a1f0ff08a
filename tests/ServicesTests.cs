using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.Unity;
using Prime31;
using Rebar;
using Rebar.Analytics;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ServicesTests
{
	static string TempDir(string name)
	{
		string dir = Path.Combine(Path.GetTempPath(), "services-" + name + "-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	// J18: Facebook sign-in, profile picture and sign-out.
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

		facebook.Logout(null);
		Assert.Equal(IdentityProvider.State.NotAuthenticated, facebook.AuthenticationState);
		FacebookProfilePicture.GetPicture(p => picture = p);
		Assert.Null(picture);
	}

	// J18: Play Games signs the local player in; an achievement unlocks once.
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

	// J20: funnel steps, with the skipped ones sent first, reach Unity Analytics and Facebook.
	[Fact]
	public void FunnelStepsReachAnalyticsWithTheirParameters()
	{
		Engine.Reset();
		Engine.DataPath = TempDir("funnel");
		AnalyticsManager.Initialize();
		var names = new[] { "Funnel Loading", "Funnel Tutorial", "Funnel Menu" };
		UserFunnelLogger.SetUserFunnelOrder(new UserFunnelLogger.UserFunnelOrder { names[0], names[1], names[2] });

		UserFunnelLogger.ActivateFunnelEvent(names[2]);

		var sent = UnityEngine.Analytics.Analytics.CustomEvents.Where(e => names.Contains(e.Key)).ToList();
		Assert.Equal(names, sent.Select(e => e.Key));
		Assert.Equal(1, sent[0].Value["automatic"]);
		Assert.Equal(2, sent[1].Value["automatic"]);
		Assert.False(sent[2].Value.ContainsKey("automatic"));
		Assert.Equal(names, FB.LoggedAppEvents.Where(e => names.Contains(e.Name)).Select(e => e.Name));
		Assert.Equal("--complete", File.ReadAllText(Path.Combine(Engine.DataPath, "sentFunnel.txt")));
	}

	// J22: a run is recorded from game start to game over, with its score.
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
