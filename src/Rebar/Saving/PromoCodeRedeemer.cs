/*
 * Redeems promo codes, either from URLs that begin with a subclass-defined prefix or from direct
 * HandleCode calls. BecomeCurrentGame subscribes to incoming URLs and replays a URL that arrived
 * earlier. HandleCode rejects codes already stored as a transaction and codes tried while offline.
 * It then looks the code up in the configuration and checks its date window. A valid code becomes
 * an unclaimed transaction and is saved if this save is current, and a notification is posted.
 * Subclasses decide how results are claimed or shown.
 */
using Rebar.Config;
using Rebar.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Saving {
    public abstract class PromoCodeRedeemer {
        public const string PromoCodeRedeemedNotification = "PromoCodeRedeemed";
        public const string PromoCodeKey = "code";
        public const string ContentsKey = "contents";

        protected abstract string PromoCodeURLPrefix { get; }

        public ISaveGameBase SaveGame { get; set; }

        protected abstract void ClaimPromoCodes();

        protected abstract void DisplayErrorMesssage(PromoCodeResult result);

        protected PromoCodeRedeemer() {
        }
        
        public void BecomeCurrentGame() {
            Aragog.Instance.OnHandleURL += HandleURL;
            // Handles a URL that arrived before this save became current.
            if (Aragog.Instance.LastHandledURL != null) {
                HandleURL(Aragog.Instance.LastHandledURL);
            }
        }

        public void ResignCurrentGame() {
            Aragog.Instance.OnHandleURL -= HandleURL;
        }
        
        private void HandleURL(string url) {
            if (url.StartsWith(PromoCodeURLPrefix)) {
                // Clears the stored URL so that a later BecomeCurrentGame does not redeem the same
                // code again.
                Aragog.Instance.LastHandledURL = null;
                string code = url.Substring(PromoCodeURLPrefix.Length);
                HandleCode(code, HandlePromoCodeResult);
            }
        }

        protected virtual void HandlePromoCodeResult(PromoCodeResult result) {
            if (result == PromoCodeResult.Success) {
                ClaimPromoCodes();
            }
            else {
                DisplayErrorMesssage(result);
            }
        }

        protected virtual bool CheckConnected() {
            // Needs both network reachability and a known server time; without server time the
            // date window check could not be trusted.
            return ApplicationUtils.InternetReachability != NetworkReachability.NotReachable && TimeUtil.HasServerTime;
        }

        public void HandleCode(string code, Action<PromoCodeResult> callback) {
            // Lower-cases the code so that transaction ids and configuration lookups match
            // whatever letter case was entered.
            code = code.ToLower();
            // The code itself is the transaction id, so a code can be redeemed only once per save.
            if (SaveGame.TransactionsBase.TransactionExists(code)) {
                if (callback != null) {
                    callback(PromoCodeResult.AlreadyRedeemedLocally);
                }
                return;
            }
            if (!CheckConnected()) {
                callback(PromoCodeResult.Unavailable);
                return;
            }
            AwardData award;
            PromoCodeResult result = ProcessLocalPromoCode(code, out award);
            // A code unknown to the configuration goes to a deferred remote attempt, but only
            // while the game is playing; ProcessRemotePromoCode reports InvalidCode.
            if (result == PromoCodeResult.InvalidCode && UnityEngine.Application.isPlaying) {
                ThreadingUtil.Instance.RunLater(ProcessRemotePromoCode(code, callback), 0f);
            }
            else {
                callback(result);
                // The notification goes out after the callback and only on success, carrying the
                // code and the award.
                if (result == PromoCodeResult.Success) {
                    PostNotification(code, award);
                }
            }
        }
        
        private void PostNotification(string code, AwardData award) {
            NotificationCenter.DefaultCenter.PostNotification(PromoCodeRedeemedNotification, this, new Dictionary<string, object>() { 
                { PromoCodeKey, code }, 
                { ContentsKey, award }
            });
        }

        private void ApplyAward(string code, string category, AwardData data) {
            // The transaction is stamped with the current game time and added as unclaimed;
            // nothing is granted until ClaimPromoCodes runs.
            TransactionData transaction = new TransactionData(SaveGame, code, GameTime.Now);
            transaction.Source = category;
            transaction.Contents = data;
            SaveGame.TransactionsBase.AddUnclaimedTransaction(transaction);
        }

        private PromoCodeResult ProcessLocalPromoCode(string code, out AwardData award) {
            PromoCode promoCode = ConfigurationFile.Instance.UniversalCodes.Get(code);
            award = null;
            if (promoCode != null)
            {
                DateTime now = TimeUtil.CurrentDate;
                // Both bounds are inclusive: a time equal to ActivationDate or ExpirationDate
                // still counts as active.
                if (now < promoCode.ActivationDate)
                {
                    return PromoCodeResult.Inactive;
                }
                if (now > promoCode.ExpirationDate)
                {
                    return PromoCodeResult.Expired;
                }
                award = promoCode.Award;
                ApplyAward(code, promoCode.Category, award);
                // Saves immediately only when this redeemer's save is the one the save manager is
                // using; otherwise the award waits for a later save.
                if (AbstractSaveManager.AbstractInstance != null && AbstractSaveManager.AbstractInstance.CurrentSaveGameBase == this.SaveGame) {
                    AbstractSaveManager.AbstractInstance.SaveData(false, false, false, null);
                }
                return PromoCodeResult.Success;
            }
            return PromoCodeResult.InvalidCode;
        }

        private IEnumerator ProcessRemotePromoCode(string code, Action<PromoCodeResult> callback) {
            callback(PromoCodeResult.InvalidCode);
            yield break;
        }
    }
}
