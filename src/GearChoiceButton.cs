/*
 * Shows one gear choice as a title and icon, and on click passes that gear's ID to
 * FinishedGearChooser's ChooseGift; FreeGearChooser is hidden from the Inspector, so code must
 * assign it before any click.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Easyception;
using Rebar;

public class GearChoiceButton : MonoBehaviour
{
    public IconDisplayer GearIcon;
    public Text Title;
    [HideInInspector]
    public ChooseFreeGear FreeGearChooser;
    Gear gear;
    public Gear Gear
    {
        get
        {
            return gear;
        }
        set
        {
            gear = value;
            
            Title.text = gear.Name;
            GearIcon.DisplayItem = gear;
        }
    }

    public void Click()
    {
        FreeGearChooser.ChooseGift(Gear.ID);
    }
}
