using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Prime31;
using Rebar.Util;
using UnityEngine;

// Looked into the Unity Social API. It doesn't have achievements(?), though has log in/out functionality. It's unclear if it works for Native Game Center.
namespace Rebar
{
    /// <summary>
    /// Provides an abstration layer over platform-specific game services (such as Game Center and Google Play Games Services).
    /// All logging in, and achievement unlocking can be done through here.
    /// 
    /// In addition, while logged in to a game service system (such as Game Center), achievements should be awarded to the service system as well. 
    /// In addition to GameServices, you can check out AchievementsManager for more indepth interaction with the achievement system.
    /// 
    /// Calling various functions will cause the user to be prompted to log in, if not logged in already.
    /// Rebar will keep track of whether the user chose to stop logging in, so the user won't be harrassed with logins
    /// when clicking on building shields, or unlocking even respecting achievements, which cause the authenticate function to be called again.
    /// In this way, the user can explicitly choose to log in or not
    /// </summary>
    public static class GameServices
    {
        #region Events

        public static event EventHandler<EventArgs> Authenticated;

        public static event EventHandler<EventArgs> AuthenticationFailed;

        public static event EventHandler<EventArgs> UserSignedOut;

        #endregion // Events

        #region Logging In and Out

        /// <summary>
        /// This is just a place to save the decision of the user to not log in.
        /// </summary>
        const string ExplicitlyDontLogInKey = "ExplicitlyDontLogIn";
        /// <summary>
        /// Stored in PlayerPrefs. A missing key reads as 0, meaning false. Set on failure or
        /// sign-out, cleared on success.
        /// </summary>
        public static bool ExplicitlyDontLogIn
        {
            get
            {
                return PlayerPrefs.GetInt(ExplicitlyDontLogInKey) != 0;
            }
            private set
            {
                PlayerPrefs.SetInt(ExplicitlyDontLogInKey, value ? 1 : 0);
            }
        }

        /// <summary>
        /// True iff authentication is in progress, but Authenticated or AuthenticationFailed has not yet fired
        /// </summary>
        static bool LoggingIn = false;
        /// <summary>
        /// Dropped when authentication fails. toRunWhenLoggedIn is kept across failures and runs on
        /// a later success.
        /// </summary>
        static List<Action> toRunWhenLoggedInUnlessFailure = new List<Action>();
        static List<Action> toRunWhenLoggedIn = new List<Action>();

        static GameServices()
        {
            Prime31.GPGManager.authenticationSucceededEvent += str => OnAuthenticated();
            Prime31.GPGManager.authenticationFailedEvent += OnAuthenticationFailure;
            Prime31.GPGManager.userSignedOutEvent += ExplicitlyLoggedOut;

            // An empty ID matches nothing. The call only fills the metadata cache.
            AchievementsManager.GetMetadata(string.Empty); // Dummy call to make sure the achievement metata gets pre-loaded
        }
        
        private static void OnAuthenticated()
        {
            LoggingIn = false;
            ExplicitlyDontLogIn = false;
            // Queued callbacks run before the Authenticated event fires. Each list is cleared
            // after it has run.
            foreach (var toRun in toRunWhenLoggedIn) { toRun(); }
            foreach (var toRun in toRunWhenLoggedInUnlessFailure) { toRun(); }
            toRunWhenLoggedIn.Clear();
            toRunWhenLoggedInUnlessFailure.Clear();
            if (Authenticated != null) { Authenticated(typeof(GameServices), EventArgs.Empty); }
        }

        private static void OnAuthenticationFailure(string error)
        {
            LoggingIn = false;
            // Only the cancel-on-failure callbacks are discarded.
            toRunWhenLoggedInUnlessFailure.Clear();
            ExplicitlyDontLogIn = true;
            if (AuthenticationFailed != null) { AuthenticationFailed(typeof(GameServices), EventArgs.Empty); }
        }

        /// <summary>
        /// Log in. It doesn't usually need to be called explicitly, since most
        /// methods will log in the user automatically
        /// </summary>
        public static void Authenticate()
        {
            // Repeated calls while a login is pending issue one authenticate request. Only the
            // success or failure events reset LoggingIn.
            if (LoggingIn)
            {
                return;
            }
            LoggingIn = true;
            PlayGameServices.authenticate();
        }

        /// <summary>
        /// Tells us whether we are logged in to Google Play Games. Works in Unity Editor
        /// </summary>
        public static bool IsLoggedIn()
        {
            return PlayGameServices.isSignedIn();
        }

        /// <summary>
        /// Run a given callback after the user is authenticated to GameCenter/Google Play Games.
        /// The callback will be called immediately if already authenticated.
        /// Otherwise, the callback will be called when authentication succeeds.
        /// Optionally cancelOnFailure may be specified so that the callback will never be invoked
        /// if the user cancels authentication or authentication otherwise fails.
        /// </summary>
        public static void RunWhenLoggedIn(Action toRun, bool cancelOnFailure = false)
        {
            if (IsLoggedIn())
            {
                toRun();
            }
            else
            {
                (cancelOnFailure ? toRunWhenLoggedInUnlessFailure : toRunWhenLoggedIn).Add(toRun);
            }
        }

        /// <summary>
        /// Log the user out, which can be very helpful when debugging
        /// </summary>
        public static void LogOut()
        {
            PlayGameServices.signOut();
            // Sets the flag and raises UserSignedOut here, whether or not the service raises its
            // own sign-out event.
            ExplicitlyLoggedOut();
        }

        private static void ExplicitlyLoggedOut()
        {
            ExplicitlyDontLogIn = true;
            if (UserSignedOut != null) { UserSignedOut(typeof(GameServices), EventArgs.Empty); }
        }
        #endregion // Logging In and Out

        #region Player Characteristics

        /// <summary>
        /// Returns the current player ID
        /// </summary>
        public static string PlayerID
        {
            get { return Prime31.PlayGameServices.getLocalPlayerInfo().playerId; }
        }

        #region Avatar Loading

        /// <summary>
        /// Loads a googleplaygames:// URL (as returned from avatarUri) into a texture.
        /// </summary>
        public static void LoadAvatar(string url, Action<Texture2D> callback)
        {
            if (string.IsNullOrEmpty(url))
            {
                // An empty URL calls back with null at once.
                callback(null);
                return;
            }
            
            // Subscribes to the loaded event only once, on first use.
            if (AvatarCallbacks == null)
            {
                Prime31.GPGManager.profileImageLoadedAtPathEvent += LoadAvatarFinished;
                AvatarCallbacks = new Dictionary<string, Action<Texture2D>>();
            }

            string key;
            {
                var filename = Path.GetFileName(url);
                var dirname = Path.GetFileName(Path.GetDirectoryName(url));
                // Key from the last directory and the file name, e.g. "a/b/c" gives "b-c".
                // LoadAvatarFinished finds it again through the saved file's name without
                // extension.
                key = dirname + "-" + filename;
            }

            // Start loading the image, or subscribe to the existing load callback (if previous action is pending)
            if (AvatarCallbacks.ContainsKey(key))
            {
                // Concurrent requests for the same image share one load.
                AvatarCallbacks[key] += callback;
            }
            else
            {
                AvatarCallbacks[key] = callback;
                PlayGameServices.loadProfileImageForUri(url);
            }
        }

        static Dictionary<string, Action<Texture2D>> AvatarCallbacks;
        private static void LoadAvatarFinished(string path)
        {
            // Paths with no pending key are ignored. The entry is removed before the callback, so
            // the callback can start a fresh load.
            string key = Path.GetFileNameWithoutExtension(path);
            if (AvatarCallbacks.ContainsKey(key))
            {
                Action<Texture2D> callback = AvatarCallbacks[key];
                AvatarCallbacks.Remove(key);
                // The 0×0 size is replaced by LoadImage.
                var texture = new Texture2D(0, 0);
                byte[] pngBytes = File.ReadAllBytes(path);
                texture.LoadImage(pngBytes);
                callback(texture);
            }
        }

        private static IEnumerator DownloadImageWithWWW(string url, Action<Texture2D> callback)
        {
            var request = new WWW(url);
            yield return request;
            if (!string.IsNullOrEmpty(request.error))
            {
                Debug.LogWarning("Error requesting Google Play avatar: " + request.error);
                callback(null);
            }
            else
            {
                var tex = request.texture;
                if (tex == null)
                {
                    Debug.LogWarning("Invalid picture returned as Google Play avatar: " + request.text);
                }
                else
                {
                    callback(tex);
                }
            }
        }

        /// <summary>
        /// Load the local player's profile picture
        /// </summary>
        public static void LoadPlayerAvatar(Action<Texture2D> callback)
        {
            var localPlayerInfo = PlayGameServices.getLocalPlayerInfo();

            string avatarUri = localPlayerInfo.avatarUri;
            string avatarUrl = localPlayerInfo.avatarUrl;

            // Prefers the service URI. Otherwise the URL is downloaded in a coroutine. With
            // neither, the callback gets null.
            if (!string.IsNullOrEmpty(avatarUri))
            {
                LoadAvatar(avatarUri, callback);
            }
            else if (!string.IsNullOrEmpty(avatarUrl))
            {
                ThreadingUtil.Instance.RunLater(DownloadImageWithWWW(avatarUrl, callback));
            }
            else
            {
                callback(null);
            }
        }
        #endregion // Avatar Loading

        #endregion // Player Characteristics

        /// <summary>
        /// Stub for implementing prompting to log in after clicking on the login button in the UI.
        /// </summary>
        public static string GetGameServicesLoginPrompt(string reason)
        {
            if (!string.IsNullOrEmpty(reason))
            {
                // E.g. reason "save progress" gives "Log in to Google Play Games to save
                // progress."
                return "Log in to Google Play Games to " + reason + ".";
            }
            else
            {
                return "Log in to Google Play Games.";
            }
        }

        public static void PromptLogin(string reason, Action onLoginComplete)
        {
            MessageQueue.SystemMessages.QueueMessage(
                new DialogMessage(GetGameServicesLoginPrompt(reason), "LOG IN", "Log In", "Cancel"),
                result =>
                {
                    // Any result other than Yes leaves onLoginComplete uncalled.
                    if (result.Result == DialogResult.Yes)
                    {
                        // Runs at once if already signed in. Otherwise it is queued and dropped if
                        // authentication fails.
                        RunWhenLoggedIn(onLoginComplete, true);
                        PlayGameServices.authenticate();
                    }
                }
            );
        }
    }
}
