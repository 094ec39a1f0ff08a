/*
 * Each subclass instance takes a slot number from its controller in Awake. When a layer-8 body
 * enters, it tells the subclass whether that slot's bit was already set, then sets the bit. The
 * subclass's notification is posted on every entry, whether or not the item was already collected.
 */
using UnityEngine;
using Rebar.Util;

public abstract class OneTimeCollectible : MonoBehaviour {
    protected int index;

    protected virtual void Awake(){
        // The slot depends on which chunk the controller is on, and how many collectibles it has
        // counted there, when Awake runs.
        index = controllerInstance.NewCollectible();
    }

    private void OnTriggerEnter2D(Collider2D collider) {
        if (collider.gameObject.layer == 8) {
            bool alreadyWasCollected = BitSetUtil.IsBitSet(controllerInstance.collected, index);
            // The previous state is read before the bit is set, so the subclass can tell a first
            // collection from a repeat.
            Collected(alreadyWasCollected);
            if(! alreadyWasCollected){
                BitSetUtil.SetBit(controllerInstance.collected, index);
            }
            Rebar.Util.NotificationCenter.DefaultCenter.PostNotification(CollectedNotification, this);
        }

    }
    protected abstract void Collected(bool alreadyWasCollected);
    protected abstract OneTimeCollectibleController controllerInstance { get; }
    protected abstract string CollectedNotification { get; }
}
