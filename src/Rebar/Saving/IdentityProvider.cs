using System;
using Rebar.Util;

namespace Rebar.Saving
{
	/// <summary>
	/// A sign-in service (e.g. Facebook) whose account a save game can be linked to. Every change of
	/// AuthenticationState posts LoginStateChangedNotification with the provider as sender.
	/// </summary>
	public abstract class IdentityProvider
	{
		public const string LoginStateChangedNotification = "IdentityProviderLoginStateChangedNotification";

		public enum State
		{
			NotAuthenticated,
			Authenticated,
			PreviouslyAuthenticated,
			RestoringSession,
			SigningIn,
			SigningOut
		}

		private State authenticationState = State.NotAuthenticated;

		public State AuthenticationState
		{
			get
			{
				return authenticationState;
			}
			protected set
			{
				if (authenticationState != value)
				{
					authenticationState = value;
					NotificationCenter.DefaultCenter.PostNotification(LoginStateChangedNotification, this);
				}
			}
		}

		public bool Authenticated
		{
			get { return authenticationState == State.Authenticated; }
		}

		/// <summary>
		/// Names the provider in logins and in IdentityData.Provider.
		/// </summary>
		public abstract string ProviderKey { get; }

		/// <summary>
		/// The signed-in user's ID with this provider, its display name and access token; null when
		/// not signed in.
		/// </summary>
		public string Identity { get; protected set; }
		public string IdentityName { get; protected set; }
		public string Token { get; protected set; }

		/// <summary>
		/// The callback gets the provider and, on failure, the error; Authenticated tells success.
		/// </summary>
		public abstract void Login(Action<IdentityProvider, IdentityProviderError?> callback);

		public abstract void Logout(Action<IdentityProvider, IdentityProviderError?> callback);
	}

	public enum IdentityProviderError
	{
		UserCanceled,
		NetworkError,
		PermissionDenied,
		Unknown
	}

	public static class IdentityProviderErrorExtensions
	{
		public static string GetErrorMessage(this IdentityProviderError error)
		{
			switch (error)
			{
			case IdentityProviderError.UserCanceled:
				return "Sign in was canceled.";
			case IdentityProviderError.NetworkError:
				return "Could not connect. Check your internet connection and try again.";
			case IdentityProviderError.PermissionDenied:
				return "Permission to sign in was not given.";
			default:
				return "Unexpected error. Try again later.";
			}
		}
	}
}
