/*
 * Gear overlay that keeps its scroll list in step with purchases. It rebuilds the list when
 * restored purchases are announced or when an overlay above it disappears, and it posts a
 * gear-change notification when it closes. The restore button is hidden at start, so
 * RestorePurchases runs only if something enables that button again.
 */
using UnityEngine;
using Easyception;
using Rebar;
using Rebar.Util;
using Rebar.Config;
using UnityEngine.UI;

public class GearMenuController : SceneOverlay 
{
	public GearScrollController ScrollController;

    public Button RestorePurchasesButton;

    void Start()
    {
        // This string matches GearPurchaseRestorer.GearRestoredNotification, which is posted
        // shortly after restored transactions are added to the save game.
        NotificationCenter.DefaultCenter.AddObserver(RefreshGear, "GearPurchaseRestorerRestored");
        RestorePurchasesButton.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

	public override void Close ()
	{
		base.Close ();
        NotificationCenter.DefaultCenter.PostNotification("GearChangedNotification", this);
	}

	protected override void OverlayWillDisappear (SceneOverlay overlay)
	{
		RefreshGear(null);
	}

    public void RestorePurchases()
    {
        MessageQueue.GameMessages.QueueMessage("This will restore characters bought with this Apple ID. Sign in from the main menu to sync other game progress between devices. Contact support@game-studio.example for more help.", "Alert", delegate(MessageQueue.MessageResult result) 
        {
            // Only a Yes result starts the restore; CANCEL or any other result does nothing.
            if(result.Result == DialogResult.Yes) 
            {
                GearPurchaseRestorer.RestorePurchases();
            }
        }, "RESTORE", "CANCEL");
    }

    void RefreshGear(Notification note)
    {
        ScrollController.ResetupItems();
    }

}
