using System;
using System.Collections.Generic;
using Easyception;
using Rebar;
using Rebar.Config;
using Rebar.Sauron;
using Rebar.Util;
using Rebar.Saving;
using UnityEngine;

public class GearPurchaseRestorer
{
    public const string GearRestoredNotification = "GearPurchaseRestorerRestored";

    /// <summary>
    /// The restore observer is added only once, so repeated restores never register duplicate
    /// handlers.
    /// </summary>
    static bool initialized = false;

    static object ScheduledNotificationReceipt;

    public static void RestorePurchases()
    {
        if(!initialized)
        {
            initialized = true;
            NotificationCenter.DefaultCenter.AddObserver(PurchaseRestored, "InAppPurchaseRestored");
        }
        IAP.restoreCompletedTransactions();
    }

    /// <summary>
    /// Runs once per restored transaction and records the contents of the matching bundle in the
    /// current save.
    /// </summary>
    static void PurchaseRestored(Notification note)
    {
        IAPCompletionEventArgs eventArgs = (IAPCompletionEventArgs)note.UserInfo["args"];
        InAppPurchase product = (InAppPurchase)note.Sender;
        List<StoreItemBundle> matchingItems = new List<StoreItemBundle>();
        foreach (StoreItem item in Catalog.Instance.Store) 
        {
            if(item.Product != null && item.Product.ProductID == product.ProductID && item is StoreItemBundle)
            {
                matchingItems.Add((StoreItemBundle)item);
            }
        }

        // A restored product with no matching bundle is logged and skipped, leaving the save
        // untouched.
        if(matchingItems.Count == 0)
        {
            Debug.LogError("No store item matches restored InAppPurchase " + product.ProductID);
            return;
        }

        matchingItems.Sort(delegate (StoreItemBundle a, StoreItemBundle b) 
        {
            // this will guarantee shorter IDs happen first. This is to handle the case of both
            // "cat.bikes.cashBundle03" and "cat.bikes.cashBundle03_10_new" apperaing in the store. The
            // shorter one comes first and will be satisfied first. 
            // It's okay to sort a db item like this because it is just a list of references. Should NOT do this to
            // the actual db, though.
            int aUnderscores = a.ID.Length;
            int bUnderscores = b.ID.Length;

            if(aUnderscores < bUnderscores)
                return -1;
            else if(aUnderscores > bUnderscores)
                return 1;
            else
                return 0;
        });
        
        // Only the match with the shortest ID is credited; an ID of length 22 sorts before one of
        // length 29.
        StoreItemBundle bundle = matchingItems[0];

        SaveGame saveGame = ObleViaSaveManager.Instance.CurrentSaveGame;
        TransactionData transaction = new TransactionData(saveGame, eventArgs.Purchase.PurchaseID, GameTime.Now);
        transaction.Contents = bundle.Contents;
        saveGame.Transactions.AddTransaction(transaction);

        // Restores that arrive together post a single refresh, because the receipt stays set until
        // the delayed notify runs 0.1 s later.
        if(ScheduledNotificationReceipt == null)
        {
            ScheduledNotificationReceipt = ThreadingUtil.Instance.RunLater(NotifyPurchasesRefreshed, 0.1f);
        }
    }

    static void NotifyPurchasesRefreshed()
    {
        // Cleared first so a restore arriving after this point schedules a fresh refresh.
        ScheduledNotificationReceipt = null;
        NotificationCenter.DefaultCenter.PostNotification(GearRestoredNotification, null);
    }
}
