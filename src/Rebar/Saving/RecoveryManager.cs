/*
 * A MonoBehaviour that restores game data from recovery links. At Awake it copies its inspector
 * settings into static fields and subscribes to incoming URLs, so URL handling continues after the
 * component is gone. A URL that starts with the recovery prefix and has a non-empty id is handled
 * like this. If a registered identity provider is still signing in, handling waits for that
 * provider's state change. Otherwise a loading alert is shown, the data is downloaded by id,
 * decoded as UTF-8 and passed to the save manager, and each failure gets its own alert.
 */
using Rebar.Sauron;
using Rebar.Util;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Rebar.Saving {
    public class RecoveryManager : MonoBehaviour {
        /// <summary>
        /// The prefix for recovery URLs; the text after it is used as the recovery id.
        /// </summary>
        public string RecoveryURLFormat = "valdarel://recovery?";
        /// <summary>
        /// Appended to the sign-in alert when the data belongs to another account.
        /// </summary>
        public string HowToLogInMessage = string.Empty;
        public AlertDisplayer MessageDisplayer;

        /// <summary>
        /// Static copies, because HandleURL and RetryHandlingURL are static event handlers that
        /// have no instance to read from.
        /// </summary>
        private static string SavedURLFormat;
        private static string SavedMessage;
        private static AlertDisplayer SavedMessageDisplayer;

        // Unity calls Awake when the first scene loads; that is when the start-up steps run.
        void Awake() { DoInitialization(); }

        private void DoInitialization() {
            SavedURLFormat = RecoveryURLFormat;
            SavedMessage = HowToLogInMessage;
            SavedMessageDisplayer = MessageDisplayer;
            // Keeps the alert displayer alive across scene loads, since later URLs can still use
            // it.
            DontDestroyOnLoad(SavedMessageDisplayer);
            Aragog.Instance.OnHandleURL += HandleURL;
            if (Aragog.Instance.LastHandledURL != null) {
                HandleURL(Aragog.Instance.LastHandledURL);
            }
        }

        /// <summary>
        /// Filled through AddIdentityProvider and never emptied; HandleURL checks each provider
        /// before it starts loading.
        /// </summary>
        private static List<IdentityProvider> ActiveIdentityProviders = new List<IdentityProvider>();

        private static void RetryHandlingURL(Notification note) {
            // Removes its own observer first, so each wait leads to one retry only; the retry
            // reads the stored URL again.
            NotificationCenter.DefaultCenter.RemoveObserver(typeof(RecoveryManager), "IdentityProviderLoginStateChangedNotification", note.Sender);
            HandleURL(Aragog.Instance.LastHandledURL);
        }

        private static void HandleURL(string url) {
            if (url.StartsWith(SavedURLFormat)) {
                string recoveryID = url.Substring(SavedURLFormat.Length);
                // A URL made of the prefix alone is ignored.
                if (recoveryID.Length > 0) {
                    // Providers are checked in order. Handling stops at the first one that is
                    // restoring or signing in, and any leftover retry observer on the idle
                    // providers before it is removed.
                    foreach (IdentityProvider provider in ActiveIdentityProviders) {
                        IdentityProvider.State authState = provider.AuthenticationState;
                        if (authState == IdentityProvider.State.RestoringSession || authState == IdentityProvider.State.SigningIn) {
                            NotificationCenter.DefaultCenter.AddObserver(RetryHandlingURL, "IdentityProviderLoginStateChangedNotification", provider, false);
                            return;
                        }
                        NotificationCenter.DefaultCenter.RemoveObserver(typeof(RecoveryManager), "IdentityProviderLoginStateChangedNotification", provider);
                    }
                    // A blocking alert that stays up until the download callback dismisses it,
                    // whatever the outcome.
                    object blockingMessage = SavedMessageDisplayer.DisplayAlert("Loading...", "Data Recovery", null, false);
                    GameDataTransfer.Instance.TransferFromServer(recoveryID, delegate (byte[] data, GameDataTransfer.Error error)
                    {
                        SavedMessageDisplayer.DismissAlert(blockingMessage);
                        // Null data means failure; the error type decides between a network,
                        // missing-data or unknown-error alert.
                        if (data == null) {
                            switch (error.ErrorType) {
                                case GameDataTransfer.Error.Type.NetworkError:
                                    SavedMessageDisplayer.DisplayAlert("A network error has occurred. Please make sure you are connected to the internet and try opening the recovery link again.", "Network Error", null, true);
                                    break;
                                case GameDataTransfer.Error.Type.ServerError:
                                    SavedMessageDisplayer.DisplayAlert("The game data you are trying to load does not exist or is expired.", "No Data", null, true);
                                    break;
                                default:
                                    SavedMessageDisplayer.DisplayAlert("An unknown error has occurred. Please try again later or contact support for more assistance.", "Unknown Error", null, true);
                                    break;
                            }
                        }
                        else {
                            string str = null;
                            try {
                                str = Encoding.UTF8.GetString(data);
                            }
                            catch (Exception) {
                                SavedMessageDisplayer.DisplayAlert("The data returned by the server could not be decoded. Please try again or contact support for more assistance.", "Decoding Error", null, true);
                                return;
                            }
                            // NoError needs no further alert; only incompatible data, a wrong user
                            // and other codes produce one.
                            Error result = AbstractSaveManager.AbstractInstance.LoadRecoveryData(str, false);
                            if (result.Code == ErrorCode.IncompatibleData)
                            {
                                // For data that needs a newer app, the alert's action opens the
                                // app store.
                                SavedMessageDisplayer.DisplayAlert("You must upgrade to the latest version of the application before you can load this data", "Upgrade Required.", delegate() { Rebar.Sauron.Sauron.Instance.GetAppInstanceManager().AppVariation.Store.OpenStore(); });
                            }
                            else if (result.Code == ErrorCode.InvalidUser)
                            {
                                // Names the required account from the error's user info, with a
                                // placeholder when it is missing.
                                SavedMessageDisplayer.DisplayAlert("This data is associated with the account for " + result.UserInfo.Get("requiredUser", "<invalid account>") + ". You must sign into this account before you can load this recovery data. " + SavedMessage, "Sign in to restore", null);
                            }
                            else
                            {
                                if (result.Code != ErrorCode.NoError)
                                {
                                    // Any other error code is shown as corrupt data, with its
                                    // number.
                                    SavedMessageDisplayer.DisplayAlert("The data returned by the server is corrupt. (" + (int)result.Code + ") Please try again or contact support for more assistance.", "Decoding Error", null, true);
                                    return;
                                }
                            }
                        }
                    });
                }
            }
        }
        
        public static void AddIdentityProvider(IdentityProvider identityProvider) {
            ActiveIdentityProviders.Add(identityProvider);
        }
    }
}
