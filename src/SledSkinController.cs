/*
 * A skin picker overlay for the sled shown in the sled menu. At start it clones Prototype once for
 * each of that sled's skins that is not both hidden and unowned, and it turns on the saved skin's
 * toggle. Picking a skin always shows its name. Only an owned skin is saved as the sled's choice
 * and drawn on the shown sled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Rebar.Config;

public class SledSkinController : SceneOverlay
{
    public GameObject Prototype;
    
    public Text SkinName;

    private SledSkin[] skins;
    private SledMenuController SledMenu;
    private string sledID;
    private SledSkin selectedSkin;
	
	private void Start()
	{
		// The cast requires this overlay's Controller to be the sled menu.
		SledMenu = (SledMenuController)Controller;
        sledID = SledMenu.SledScrollController.CurrentSled.ID;
        var currentSkin = SaveGame.Prefs.SelectedSkinForSled(sledID);

        skins = Catalog.Instance.Inventory.GetItems<SledSkin>()
			.Where(skin => skin.SledID == sledID && !skin.GetHiddenAndUnowned(SaveGame))
			.ToArray();
        
        foreach (var skin in skins)
        {
            var instance = Instantiate(Prototype);
            // Clones go under the prototype's parent, keeping their local layout, and are
            // activated only after setup.
            instance.transform.SetParent(Prototype.transform.parent, false);
            instance.GetComponent<LockableItemDisplayer>().Display(SaveGame, skin);
            if (skin.ID == currentSkin)
            {
                instance.GetComponent<Toggle>().isOn = true;
                DisplaySkin(skin);
            }
            instance.SetActive(true);
        }
    }

    public void SkinSelected(SledSkinDisplayer displayer)
    {
        var skin = (SledSkin)displayer.Item;
        DisplaySkin(skin);
    }
    
    private void DisplaySkin(SledSkin skin)
    {
        selectedSkin = skin;
        
        SkinName.text = skin.Name;
        
        var owned = SaveGame.Inventory.OwnAny(skin.ID);
        if (owned)
	    {
            SaveGame.PreferencesData.SelectedSledSkins[sledID] = selectedSkin.ID;
            SledMenu.SledScrollController.CurrentDisplayItem.GetComponent<SledItemDisplayer>().UpdateSkin();
        }
    }
}
