using Rebar.Config;
using UnityEngine;

/// <summary>
/// A scrollable item that also shows whether the player owns it; the lock shows while it is
/// not owned.
/// </summary>
public class LockableItemDisplayer : ScrollableItem
{
    public GameObject Lock;

    public override void Display(SaveGame saveGame, Item item)
    {
        base.Display(saveGame, item);
        SetOwned(saveGame.Inventory[item.ID] > 0);
    }

    protected virtual void SetOwned(bool owned)
    {
        if (Lock)
        {
            Lock.SetActive(!owned);
        }
    }
}
