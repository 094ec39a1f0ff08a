using System.Linq;
using UnityEngine.UI;

/// <summary>
/// The free gear trial that GameSceneController opens as "StartTrial" (lends a gear the player
/// doesn't own for a few runs) and "EndTrial" (Ending set: the runs are used up, the gear goes back).
/// </summary>
public class TrialOverlay : SceneOverlay
{
	public bool Ending;
	public Text GearName;

	Gear gear;

	void Start()
	{
		gear = Ending ? Catalog.Instance.Inventory.Get<Gear>(SaveGame.Trial.GearID)
			: Catalog.Instance.Inventory.GetItems<Gear>().FirstOrDefault(g => g.Purchasable && SaveGame.Inventory[g.ID] == 0);
		GearName.text = gear != null ? gear.Name : null;
	}

	/// <summary>
	/// Starting, the next offer is scheduled and the gear is lent for the trial's runs; ending, it
	/// is given back.
	/// </summary>
	public void Accept()
	{
		if (Ending)
		{
			SaveGame.Trial.End();
		}
		else
		{
			SaveGame.Trial.Show();
			if (gear != null)
			{
				SaveGame.Trial.Start();
				SaveGame.Prefs.SetCurrentGear(gear.ID, true);
			}
		}
		Close();
	}

	/// <summary>
	/// Declining a trial still schedules the next offer.
	/// </summary>
	public void Decline()
	{
		SaveGame.Trial.Show();
		Close();
	}
}
