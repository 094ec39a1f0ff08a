/*
 * Shows an unlocked-item popup. The extension queues an ItemUnlockMessage for an item, with an
 * optional sound and callback. The displayer works in two steps: the first ShowNext call shows the
 * item's icon and fires the Show animation trigger, and any later call reports completion through
 * FinishedCallback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Rebar;
using Rebar.Config;
using Rebar.Util;

public static class ItemUnlockDisplayerExtension
{
    public static void QueueItemUnlock(this MessageQueue queue, Item item, SoundEffect? effect = null, MessageQueue.MessageCallback callback = null)
    {
        queue.QueueMessage(new ItemUnlockMessage(item, effect), callback);
    }
}

public class ItemUnlockDisplayer : MonoBehaviour 
{
	public Action FinishedCallback;

    public IconDisplayer Icon;

    public Item Item;

    static ItemUnlockDisplayer currentDisplayer;

    bool shown = false;
	
    public void ShowNext()
    {
        if(!shown)
        {
            shown = true;
            Icon.DisplayItem = Item;
            this.GetComponent<Animator>().SetTrigger("Show");
        }
        else 
        {
            FinishedCallback();
        }
    }
}
