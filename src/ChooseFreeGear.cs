using System.Linq;
using Rebar.Config;

/// <summary>
/// Offers the player a few gear items they don't own yet; the one they choose is theirs, free.
/// </summary>
public class ChooseFreeGear : SceneOverlay
{
    public GearChoiceButton[] Choices;

    void Start()
    {
        var offered = Catalog.Instance.Inventory.GetItems<Gear>().Where(g => SaveGame.Inventory[g.ID] == 0).Take(Choices.Length).ToArray();
        for (int i = 0; i < Choices.Length; i++)
        {
            Choices[i].gameObject.SetActive(i < offered.Length);
            if (i < offered.Length)
            {
                Choices[i].FreeGearChooser = this;
                Choices[i].Gear = offered[i];
            }
        }
    }

    public void ChooseGift(string gearID)
    {
        SaveGame.Inventory.AwardInGame(gearID);
        SaveGame.Prefs.SetCurrentGear(gearID, false);
        Close();
    }
}
