using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ServicesTests
{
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
