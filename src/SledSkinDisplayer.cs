/*
 * Makes a skin's toggle clickable only when the skin is owned, then applies the base owned state.
 */
using UnityEngine.UI;

public class SledSkinDisplayer : LockableItemDisplayer 
{ 
    protected override void SetOwned(bool owned)
    {
        GetComponent<Toggle>().interactable = owned;
        base.SetOwned(owned);
    }
}
