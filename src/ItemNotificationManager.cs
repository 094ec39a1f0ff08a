/*
 * Tracks which store and inventory item IDs the player has already been told about, so that only
 * new items get flagged. Each kind keeps a HashSet for fast lookups next to the persisted list in
 * PreferencesData. Clearing adds IDs to both, and resetting rewrites both. The constructor seeds
 * the sets from saved preferences, then marks granted default items and already-unlocked sleds as
 * seen. The two query methods filter catalog items against these sets, combined with ownership
 * checks or with hidden, unlocked and affordable checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using ProtoBuf;
using Rebar;
using Rebar.Config;
using Rebar.Util;

public class ItemNotificationManager
{
    readonly SaveGame Game;
    /// <summary>
    /// In-memory copy of PreferencesData.NotifiedStoreItemIDs used for membership tests; the clear
    /// and reset methods update it and the persisted list together.
    /// </summary>
    readonly HashSet<string> NotifiedStoreItemIDs;
    readonly HashSet<string> NotifiedInventoryItemIDs;

    public ItemNotificationManager(SaveGame game)
    {
        this.Game = game;
        // Copying into sets collapses any duplicate IDs in the saved lists.
        this.NotifiedStoreItemIDs = new HashSet<string>(Game.PreferencesData.NotifiedStoreItemIDs);
        this.NotifiedInventoryItemIDs = new HashSet<string>(Game.PreferencesData.NotifiedInventoryItemIDs);

        // mark default items as already notified
        foreach (KeyValuePair<string, Rebar.Util.SecureValue> kv in Rebar.Saving.InventoryData.DefaultItems)
        {
            // Only default items granted with a count above zero are pre-marked; the rest can
            // still notify once owned.
            if (kv.Value > 0)
            {
                // note this item ID as already notified
                NotifiedInventoryItemIDs.Add(kv.Key);

                // also note any corresponding store item ID as already notified
                //    this is to 'mirror' the behavior of inventory notifications
                //    where a newly available store item is implicitly considered
                //    equivalent to the inventory item
                InventoryItem ii = Catalog.Instance.Inventory.Get(kv.Key);
                if (ii == null)
                {
                    // A default ID with no catalog entry is logged and skipped; its inventory ID
                    // has already been marked above.
                    UnityEngine.Debug.LogError("No inventory item is defined for default item id "+kv.Key);
                    continue;
                }
                // The linked store item, if there is one, is also marked seen; a null result only
                // means there is nothing to mark.
                StoreItem si = ii.GetStoreItem(null);
                if (si != null)
                {
                    NotifiedStoreItemIDs.Add(si.ID);
                }
            }
        }
        
        // mark unlocked sleds as already notified
        StoreItem[] storeItems = Catalog.Instance.Store.GetItems("sleds");
        foreach (StoreItem si in storeItems)
        {
            if (si.GetUnlocked(game, null))
            {
                NotifiedStoreItemIDs.Add(si.ID);
            }
        }
    }

    bool ShouldNotifyStoreItem(string ID)
    {
        return !(NotifiedStoreItemIDs.Contains(ID));
    }

    bool ShouldNotifyInventoryItem(string ID)
    {
        return !(NotifiedInventoryItemIDs.Contains(ID));
    }

    /// <summary>
    /// The ID projection is lazy and is consumed once, inside ClearNotificationsForIDs.
    /// </summary>
    public void ClearNotificationsForInventoryItems<T>(IEnumerable<T> items) where T : InventoryItem
    {
        ClearNotificationsForInventoryItemIDs(items.Select(i => i.ID));
    }

    public void ClearNotificationsForStoreItems<T>(IEnumerable<T> items) where T : StoreItem
    {
        ClearNotificationsForStoreItemIDs(items.Select(i => i.ID));
    }

    void ClearNotificationsForStoreItemIDs(IEnumerable<string> IDs)
    {
        ClearNotificationsForIDs(IDs, NotifiedStoreItemIDs, Game.PreferencesData.NotifiedStoreItemIDs);
    }

    void ClearNotificationsForInventoryItemIDs(IEnumerable<string> IDs)
    {
        ClearNotificationsForIDs(IDs, NotifiedInventoryItemIDs, Game.PreferencesData.NotifiedInventoryItemIDs);
    }

    /// <summary>
    /// The Contains check keeps these calls from appending duplicates to the persisted list:
    /// clearing ["a", "a"] appends "a" once. IDs that are already in the set, including ones the
    /// constructor marked only in memory, are not appended.
    /// </summary>
    void ClearNotificationsForIDs(IEnumerable<string> IDs, HashSet<string> storedIDSet, List<string> storedIDList)
    {
        foreach (string id in IDs)
        {
            if (!storedIDSet.Contains(id))
            {
                storedIDSet.Add(id);
                storedIDList.Add(id);
            }
        }
    }

    public void ResetStoreItemNotificationsTo(List<string> newItems)
    {
        // Both the set and the persisted list are emptied first, so a null newItems leaves no
        // store item marked seen, including the default items and sleds marked by the constructor.
        NotifiedStoreItemIDs.Clear();
        Game.PreferencesData.NotifiedStoreItemIDs.Clear();
        if (newItems != null)
        {
            foreach (string id in newItems)
            {
                NotifiedStoreItemIDs.Add(id);
                Game.PreferencesData.NotifiedStoreItemIDs.Add(id);
            }
        }
    }

    public void ResetInventoryItemNotificationsTo(List<string> newItems)
    {
        // Same rewrite as the store version, applied to the inventory set and its persisted list.
        NotifiedInventoryItemIDs.Clear();
        Game.PreferencesData.NotifiedInventoryItemIDs.Clear();
        if (newItems != null)
        {
            foreach (string id in newItems)
            {
                NotifiedInventoryItemIDs.Add(id);
                Game.PreferencesData.NotifiedInventoryItemIDs.Add(id);
            }
        }
    }

    public IEnumerable<T> GetInventoryItemsNeedingNotification<T>() where T : InventoryItem
    {
        var items = Catalog.Instance.Inventory.GetItems<T>();
        var inventory = Game.Inventory;
        // Deferred query, so the filter reads the seen set and the inventory counts when the
        // result is enumerated, not when this method returns.
        return items.Where(i => ShouldNotifyInventoryItem(i.ID) && inventory[i.ID] > 0);
    }

    public IEnumerable<StoreItem> GetStoreItemsNeedingNotification(string tag, bool affordable = false)
    {
        var items = Catalog.Instance.Store.GetItems(tag);
        // An item must be unseen, not hidden and unlocked; affordability is tested only when
        // affordable is true. The query is deferred like the inventory one.
        return items.Where(i => ShouldNotifyStoreItem(i.ID) && !i.GetHidden(Game, null) && i.GetUnlocked(Game, null) && (!affordable || i.IsAffordable(Game)));
    }
}
