/*
 * Shows an item's icon on the sibling Image and shares icon memory through a static retain count
 * per Item. Each displayer showing an item adds one to that count, and the item's UnloadIcon is
 * called only when the last displayer lets go, either on reassignment or on destruction. Assigning
 * the same item again does nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rebar.Config;
using Rebar.Util;
using Easyception;

[RequireComponent(typeof(Image))]
public class IconDisplayer : MonoBehaviour
{
	Image Image;

	Item displayItem;

    static Dictionary<Item, int> retainCounts = new Dictionary<Item, int>();

	public Item DisplayItem {
		get {
			return this.displayItem;
		}
		set {
            if(this.displayItem == value)
                return;

			if(!Image)
			{
				Image = GetComponent<Image>();
			}
			
			if(Image)
			{
				// The old sprite is cleared before the new icon's callback runs, so the previous
				// item never stays on screen.
				Image.sprite = null;

                if(this.displayItem != null)
                {
                    UnloadIcon(this.displayItem);
                }

				this.displayItem = value;

                if(this.displayItem != null)
                {
                    LoadIcon(this.displayItem);
                }

				if(displayItem != null)
				displayItem.LoadIcon((sprite)=>
				                     {
					// The callback checks both Image and sprite, so a destroyed Image or a missing
					// sprite leaves the display unchanged.
					if(Image && sprite)
					{
						Image.sprite = sprite;
						Image.SetNativeSize();
						Image.enabled = true;
					}
				});
			}
		}
	}

    void OnDestroy()
    {
        if(this.displayItem != null)
        {
            UnloadIcon(this.displayItem);
        }
    }

    static void UnloadIcon(Item item)
    {
        int retainCount;
        if(retainCounts.TryGetValue(item, out retainCount))
        {
            retainCount--;
            // Example: two displayers on one item give a count of 2. The first unload leaves 1;
            // the second removes the entry and unloads the icon. An item with no entry is ignored.
            if(retainCount <= 0)
            {
                retainCounts.Remove(item);
                item.UnloadIcon();
            }
            else
            {
                retainCounts[item] = retainCount;
            }
        }
    }

    static void LoadIcon(Item item)
    {
        // A missing entry starts at 0, so the first displayer sets the count to 1.
        int retainCount = retainCounts.Get(item, 0);

        retainCount++;

        retainCounts[item] = retainCount;
    }
}
