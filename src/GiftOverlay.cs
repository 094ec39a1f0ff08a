using UnityEngine;

/// <summary>
/// The free gift overlay that GiftRibbon opens: claiming pays the gift, starts the next wait and
/// closes the overlay.
/// </summary>
public class GiftOverlay : SceneOverlay
{
	public void Claim()
	{
		if (!SaveGame.Gifts.GiftAvailable)
		{
			return;
		}
		int amount = SaveGame.Gifts.ClaimGift();
		UIController.AwardedCurrencyDuringUI(amount, transform.position);
		SaveGame.Tutorials.Step(TutorialStep.FreeGiftClaimed);
		Close();
	}
}
