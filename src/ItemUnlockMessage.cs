/*
 * Queue message that shows an item unlock. Show loads the ItemUnlockDisplay prefab and places an
 * instance under the dialog root, wired to this item and to FinishedShowing; it then plays the
 * optional sound and starts the display. When the displayer finishes, FinishedShowing reports this
 * message as dismissed to its queue. Hide destroys the instance, so a later Show builds a new one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rebar;
using Rebar.Config;
using Rebar.Util;

public class ItemUnlockMessage : IQueueableMessage
{
    Item Item;
    ItemUnlockDisplayer Displayer;
    SoundEffect? SoundEffect;

    public ItemUnlockMessage(Item item, SoundEffect? soundEffect)
    {
        Item = item;
        SoundEffect = soundEffect;
    }

    void IQueueableMessage.Show ()
    {
        if( Displayer == null)
        {
            PrefabLoader.Load("ItemUnlockDisplay", (go)=>{
                GameObject instance = GameObject.Instantiate(go);
                Displayer = instance.GetComponent<ItemUnlockDisplayer>();
                Displayer.transform.SetParent(MessageQueue.DialogRoot.transform, false);
                Displayer.Item = Item;
                Displayer.FinishedCallback = FinishedShowing;
            });
            if(SoundEffect != null)
                SoundManager.PlaySound(SoundEffect.Value);
            Displayer.ShowNext();

        }
    }

    void IQueueableMessage.Hide ()
    {
        if(Displayer)
        {
            GameObject.Destroy(Displayer.gameObject);
            Displayer = null;
        }
    }

    string IQueueableMessage.ID {
        get {
            // The ID is "Unlock" plus the item ID, so two unlock messages for the same item share
            // an ID.
            return "Unlock" + Item.ID;
        }
    }

    IQueueableMessageDisplayer IQueueableMessage.Queue {
        get;
        set;
    }

    void FinishedShowing()
    {
        ((IQueueableMessage)this).Queue.MessageDismissed(this, DialogResult.Dismissed, null);
    }
}
