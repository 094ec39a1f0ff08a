// Stand-in for the Facebook SDK for Unity (Facebook.Unity: FB, AccessToken, results). A local user signs
// in (or cancels, if a test says so) and signs out; the Graph API answers the user's name and, for a
// picture request, a blank texture of the asked size; app events are recorded. Nothing leaves this machine.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public enum HttpMethod
	{
		GET,
		POST
	}

	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult : IResult
	{
		Texture2D Texture { get; }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }
		public string UserId { get; private set; }

		internal AccessToken(string tokenString, string userId)
		{
			TokenString = tokenString;
			UserId = userId;
		}
	}

	class Result : ILoginResult, IGraphResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
		public AccessToken AccessToken { get; set; }
		public Texture2D Texture { get; set; }
	}

	public class AppEvent
	{
		public string Name;
	}

	public static class FB
	{
		// The local user this stand-in signs in.
		public static string LocalUserId = "100000000000001";
		public static string LocalUserName = "Local Player";
		/// <summary>When set, the next login is cancelled by the user.</summary>
		public static bool CancelNextLogin;
		public static readonly List<AppEvent> LoggedAppEvents = new List<AppEvent>();

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		/// <summary>
		/// Here onInitComplete runs before Init returns and onHideUnity is never called; the SDK
		/// calls back only once its native side has loaded.
		/// </summary>
		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			if (onInitComplete != null)
				onInitComplete();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			var result = new Result();
			if (!IsInitialized)
			{
				result.Error = "FB.Init() has not been called";
			}
			else if (CancelNextLogin)
			{
				CancelNextLogin = false;
				result.Cancelled = true;
			}
			else
			{
				AccessToken.CurrentAccessToken = new AccessToken("local-token-" + LocalUserId, LocalUserId);
				result.AccessToken = AccessToken.CurrentAccessToken;
			}
			if (callback != null)
				callback(result);
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		/// <summary>
		/// The method and formData are ignored, and a picture request gets a blank square texture
		/// sized by the query's width (50 if none), not an image from the Graph API.
		/// </summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			var result = new Result();
			if (!IsLoggedIn)
			{
				result.Error = "An active access token must be used to query information about the current user.";
			}
			else if (query.Contains("/picture"))
			{
				int size = 50;
				int at = query.IndexOf("width=");
				if (at >= 0)
				{
					int end = query.IndexOfAny(new[] { '&' }, at);
					int.TryParse(end < 0 ? query.Substring(at + 6) : query.Substring(at + 6, end - at - 6), out size);
				}
				result.Texture = new Texture2D(Math.Max(size, 1), Math.Max(size, 1));
			}
			else
			{
				result.ResultDictionary = new Dictionary<string, object> { { "id", LocalUserId }, { "name", LocalUserName } };
			}
			if (callback != null)
				callback(result);
		}

		/// <summary>
		/// The amount, currency and parameters are dropped here; the SDK sends them with the
		/// purchase event.
		/// </summary>
		public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
		{
			LogAppEvent("fb_mobile_purchase");
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			LoggedAppEvents.Add(new AppEvent { Name = logEvent });
		}
	}
}
