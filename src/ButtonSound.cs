/*
 * Plays a UI click sound when the object is clicked, choosing a forward or back effect from Style.
 * Clicks on a Selectable that is not interactable stay silent.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Selectable))]
public class ButtonSound : MonoBehaviour, IPointerClickHandler
{
    public ButtonSoundStyle Style;

    /// <summary>
    /// Call this function once button has been clicked
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (GetComponent<Selectable>().IsInteractable())
        {
            SoundManager.PlaySound(GetSoundEffect());
        }
    }

    /// <summary>
    /// Back maps to the back click, and Normal or any other value falls through to the forward
    /// click.
    /// </summary>
    private SoundEffect GetSoundEffect()
    {
        switch (Style)
        {
            case ButtonSoundStyle.Normal:
                return SoundEffect.UIClickForward;
            case ButtonSoundStyle.Back:
                return SoundEffect.UIClickBack;
            default:
                return SoundEffect.UIClickForward;
        }
    }
}
