/*
 * Signs the player in and out through the Facebook SDK and keeps the result in the inherited
 * state: AuthenticationState, Identity, Token and IdentityName. Both Login and the session check
 * on creation end in SignedIn, which reports success only after the name request returns.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;

namespace Rebar.Saving
{
	/// <summary>
	/// Facebook sign-in through the Facebook SDK. Created on first use; a session the SDK still
	/// holds is restored then.
	/// </summary>
	public class IdentityProviderFacebook : IdentityProvider
	{
		private static readonly string[] ReadPermissions = { "public_profile", "user_friends" };

		private static IdentityProviderFacebook instance;

		public static IdentityProviderFacebook Instance
		{
			get
			{
				if (instance == null)
				{
					// Stored before RestoreSession runs, so reading Instance again during the SDK
					// callbacks returns this object rather than starting a second init.
					instance = new IdentityProviderFacebook();
					instance.RestoreSession();
				}
				return instance;
			}
		}

		public override string ProviderKey { get { return "graph.facebook.com"; } }

		private IdentityProviderFacebook()
		{
		}

		private void RestoreSession()
		{
			AuthenticationState = State.RestoringSession;
			FB.Init(() =>
			{
				if (FB.IsLoggedIn)
				{
					// A restored session has no caller to notify; Callback skips a null callback.
					SignedIn(null);
				}
				else
				{
					AuthenticationState = State.NotAuthenticated;
				}
			});
		}

		public override void Login(Action<IdentityProvider, IdentityProviderError?> callback)
		{
			if (Authenticated)
			{
				// Already signed in: reports success at once without asking the SDK again.
				Callback(callback, null);
				return;
			}
			AuthenticationState = State.SigningIn;
			FB.LogInWithReadPermissions(ReadPermissions, result =>
			{
				if (result.Cancelled)
				{
					AuthenticationState = State.NotAuthenticated;
					Callback(callback, IdentityProviderError.UserCanceled);
				}
				else if (!string.IsNullOrEmpty(result.Error) || result.AccessToken == null)
				{
					// An error text or a missing token both count as Unknown.
					AuthenticationState = State.NotAuthenticated;
					Callback(callback, IdentityProviderError.Unknown);
				}
				else
				{
					SignedIn(callback);
				}
			});
		}

		/// <summary>
		/// Takes the user's ID and token, then asks for the user's name before reporting success.
		/// </summary>
		private void SignedIn(Action<IdentityProvider, IdentityProviderError?> callback)
		{
			// Reached only after a successful login result or FB.IsLoggedIn, so CurrentAccessToken
			// is expected to be set here.
			Identity = AccessToken.CurrentAccessToken.UserId;
			Token = AccessToken.CurrentAccessToken.TokenString;
			FB.API("/me?fields=name", HttpMethod.GET, result =>
			{
				object name;
				// A failed name request still ends Authenticated; IdentityName then keeps its
				// previous value.
				if (result.ResultDictionary != null && result.ResultDictionary.TryGetValue("name", out name))
				{
					IdentityName = name as string;
				}
				AuthenticationState = State.Authenticated;
				Callback(callback, null);
			});
		}

		public override void Logout(Action<IdentityProvider, IdentityProviderError?> callback)
		{
			// Nothing here waits on the SDK, so the callback always gets no error.
			AuthenticationState = State.SigningOut;
			FB.LogOut();
			Identity = null;
			IdentityName = null;
			Token = null;
			AuthenticationState = State.NotAuthenticated;
			Callback(callback, null);
		}

		private void Callback(Action<IdentityProvider, IdentityProviderError?> callback, IdentityProviderError? error)
		{
			if (callback != null)
			{
				callback(this, error);
			}
		}
	}
}
