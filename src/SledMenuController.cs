/*
 * The sled shop overlay opens the upgrade or skin sub-overlay only when none is open, zooms the
 * sled list while either one is shown, and steps the shop tutorials. Close is refused while the
 * upgrades tutorial is active and has not yet reached its closed step.
 */
using UnityEngine;
using UnityEngine.UI;

public class SledMenuController : SceneOverlay
{
	public SledScrollController SledScrollController;
	
	public void OpenUpgradeMenu()
	{
		if (CurrentSceneOverlay == null)
		{
			SaveGame.Tutorials.Step(TutorialStep.SledShopUpgradesDisplayed);
			OpenOverlay("SledUpgradeSelector", overlay =>
				{
					// Moving the upgrade selector to first sibling makes it draw behind its
					// sibling elements.
					overlay.transform.SetAsFirstSibling();
				});
		}
	}
	
	public void OpenSkinsMenu()
	{
		if (CurrentSceneOverlay == null)
		{
			OpenOverlay("SledSkinSelector");
		    Resources.UnloadUnusedAssets();
		}
	}
	
	protected override void DidAppear()
	{
		SaveGame.Tutorials.Step(TutorialStep.SledShopDisplayed);
	}
	
	protected override void OverlayWillAppear(SceneOverlay overlay)
	{
		if (overlay is SledUpgradeController || overlay is SledSkinController)
		{
			SledScrollController.Zoomed = true;
		}
	}
	
	protected override void OverlayWillDisappear(SceneOverlay overlay)
	{
		// Any sub-overlay leaving unzooms the list and records the upgrades-closed step, which
		// lets Close go ahead during that tutorial.
		SledScrollController.Zoomed = false;
        SaveGame.Tutorials.Step(TutorialStep.SledShopUpgradesClosed);
	}
	
	public override void Close()
	{
	    if (SaveGame.Tutorials.ActiveTutorial == Tutorial.SledShopUpgrades &&
	        SaveGame.Tutorials.LastStep != TutorialStep.SledShopUpgradesClosed)
	    {
	        return;
	    }
	    
	    base.Close();
	    
		// The sled is refreshed only when a game scene controller exists.
		var gameController = FindObjectOfType<GameSceneController>();
		if (gameController)
		{
			gameController.SnowmobileController.RefreshSled();
		}
		
        SaveGame.Tutorials.Step(TutorialStep.SledShopClosed);
    }
}
