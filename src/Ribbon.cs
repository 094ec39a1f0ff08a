/*
 * Base for ribbon buttons whose interactivity follows the save game. By default a ribbon is
 * enabled at start unless no free gift has been claimed yet, and a GiftRibbon stays enabled either
 * way. Changing InteractionEnabled flips each listed Selectable and sets each listed effect's
 * saturation to 0.5 when enabled or 0 when disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class Ribbon : MonoBehaviour
{
	public SceneController Controller;
	public Selectable[] DisableInteractionOnDisabled;

	public SaturationBrightnessContrast[] DesaturateOnDisabled;

	private bool interactionEnabled = true;

	private void Start()
	{
		// The field starts true, so a ribbon that should be enabled leaves its components as they
		// were; only disabling changes them.
		InteractionEnabled = ShouldBeEnabled();
	}

	// Only the gift ribbon stays enabled while the free gift tutorial is pending.
	public virtual bool ShouldBeEnabled()
	{
	    return !WillShowFreeGiftTutorial() || this is GiftRibbon;
	}

	private bool WillShowFreeGiftTutorial()
	{
        if (Controller.SaveGame.GameData.ScheduleData.FreeGiftsClaimed == 0) { return true; }
        return false;
	}

	public bool InteractionEnabled
	{
		get
		{
			return interactionEnabled;
		}
		set
		{
			// Only a real change touches the components, so setting the same value again does no
			// work.
			if (interactionEnabled != value)
			{
				interactionEnabled = value;

				foreach (Selectable disable in DisableInteractionOnDisabled)
				{
					disable.interactable = value;
				}

				foreach (SaturationBrightnessContrast effect in DesaturateOnDisabled)
				{
					effect.Saturation = value ? 0.5f : 0f;
					effect.Refresh();
				}
			}
		}
	}
}
