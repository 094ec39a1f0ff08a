using Rebar.Config;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A scrollable item that also shows whether the player owns it; the lock shows while it is
/// not owned, and the item is tinted dark (a purchase whitens it again).
/// </summary>
public class LockableItemDisplayer : ScrollableItem
{
    public GameObject Lock;
    public Color LockedColor = new Color(0.5f, 0.5f, 0.5f);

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
        SetColor(owned ? Color.white : LockedColor);
    }

    protected virtual void SetColor(Color color)
    {
        var image = GetComponent<Image>();
        if (image)
        {
            image.color = color;
        }
    }
}
