/*
 * Shows an item through an optional IconDisplayer, and only when the item has an icon resource.
 * Item reads the shown item back, or gives null when there is no displayer.
 */
using UnityEngine;
using Rebar.Config;

public class ScrollableItem : MonoBehaviour
{
    public IconDisplayer Displayer;

	public virtual void Display(SaveGame saveGame, Item item)
	{
        if (!string.IsNullOrEmpty(item.IconResource) && Displayer)
		{
			Displayer.DisplayItem = item;
		}
    }

    public Item Item
    {
        get 
        {
            return Displayer ? Displayer.DisplayItem : null;
        }
    }
}
