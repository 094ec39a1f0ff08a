/*
 * Finds store items for in-app purchases left unconsumed and asks the player, through a queued
 * dialog, whether to apply them. On a Yes answer it buys each matched item against the save game.
 * Matching happens when this is called, but the purchases run later inside the dialog callback.
 */
using System.Collections.Generic;
using Rebar;
using Rebar.Config;

public static class LostIAPConsumer {
    public static void CheckForUnconsumedInAppPurchases(SaveGame saveGame, Catalog catalog) {
        List<StoreItem> unconsumedStoreItems = new List<StoreItem>();
        foreach (IAPPurchase IAPPurchase in IAP.UnconsumedPurchases.Values) {
            StoreItem storeItem = null;
            foreach (StoreItem storeItem2 in catalog.Store) {
                if (storeItem2.Product != null && storeItem2.Product.ProductID.Equals(IAPPurchase.ProductID)) {
                    // A product ID that matches two or more store items counts as ambiguous. The
                    // item is cleared and that purchase is skipped, so only unique matches are
                    // offered.
                    if (storeItem == null) {
                        storeItem = storeItem2;
                    } else {
                        storeItem = null;
                        break;
                    }
                }
            }
            if (storeItem != null) {
                unconsumedStoreItems.Add(storeItem);
            }
        }

        // When no purchase finds a unique match, no dialog is shown.
        if (unconsumedStoreItems.Count > 0) {
            string message = unconsumedStoreItems.Count == 1 ? "There is a pending purchase. Would you like to apply it to your account now?" : "There are " + unconsumedStoreItems.Count + " pending purchases. Would you like to apply them to your account now?";

            MessageQueue.GameMessages.QueueMessage(new DialogMessage(message, "Alert", "YES", "NO", null), new MessageQueue.MessageCallback((MessageQueue.MessageResult result) => {
                // Any answer other than Yes applies nothing.
                if (result.Result == DialogResult.Yes) {
                    foreach (StoreItem unconsumedStoreItem in unconsumedStoreItems) {
                        // Each item is bought with quantity 1 and its result is handled before the
                        // next item is bought.
                        IPurchaseResult purchaseResult = unconsumedStoreItem.Purchase(saveGame, "PreviousUnconsumedPurchase", 1, null);
                        purchaseResult.HandlePurchaseResult(saveGame, null, null, null, null);
                    }
                }
            }));
        }
    }
}
