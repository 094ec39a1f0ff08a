/*
 * Drives the sled page of the shop as a paged scroller over the sleds the player owns or can see
 * in the store. Showing a sled fills its name, description and stat bars, then shows either the
 * selected text, the use button, the buy button or an explanation. Sled visuals load one at a time
 * through a queue. Zoomed enlarges the current sled into ZoomedSledArea and pushes the others off
 * screen, or reverses that. A change made during an animation is handled when that animation ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rebar.Config;
using Rebar.Ui;

public class SledScrollController : GameMenuScrollController
{
	private const float AnimationTime = 0.5f;
	
	public Image Speed;
	public Image Spin;
	public Image Tread;
	public Image Gas;
	
	public Text SledName;
	public Text SledDescription;
	
	public Button UseButton;
	public Button BuyButton;
	public Text BuyButtonAmountText;
	public Text NoButtonExplanationText;
	
	public Button SkinsButton;
	public Button UpgradesButton;

	public GameObject PurchaseEffect;

	public RectTransform PrototypeSledSize;
	public RectTransform ZoomedSledArea;
	
	[HideInInspector]
	public Sled CurrentSled;

	protected override Type DatabaseType
	{
		get
		{
			return typeof(Sled);
		}
	}
	
	/// <summary>
	/// An owned sled is always kept; any other sled is kept only if it has a store entry,
	/// unavailable ones included, that is not hidden for this save.
	/// </summary>
	protected override Item[] CreateDatabase()
    {
        return base.CreateDatabase().Where(inventoryItem =>
        {
            var saveGame = this.ScreenRoot.SaveGame;
            if (saveGame.Inventory.OwnAny(inventoryItem.ID)) { return true; }
            
            var storeItem = ((Sled)inventoryItem).GetStoreItemIncludingUnavailable(saveGame);
            if (storeItem == null) { return false; }
            
            return !storeItem.GetHidden(saveGame);
        }).ToArray();
    }

	protected override string InitialItemID
	{
		get
		{
			return this.ScreenRoot.SaveGame.PreferencesData.CurrentSled;
		}
	}
	
	protected override SoundEffect ChangePageSoundEffect
	{
		get
		{
			return SoundEffect.UISwitchSleds;
		}
	}
	
	/// <summary>
	/// The last sled store item flagged for a notification, or null when none is flagged.
	/// </summary>
	private StoreItem StoreItemNeedingNotification
	{
		get
		{
			var saveGame = this.ScreenRoot.SaveGame;
			var notifications = saveGame.Prefs.ItemNotifications;
			var storeItemsNeedingNotification = notifications.GetStoreItemsNeedingNotification("sleds");
			return storeItemsNeedingNotification.LastOrDefault();
		}
	}
	
	/// <summary>
	/// Displayers waiting to load; loadingSled is the one loading now, and each finished load pulls
	/// the next from here.
	/// </summary>
	private Queue<SledItemDisplayer> queue = new Queue<SledItemDisplayer>();
	
	protected override void Start()
	{
		base.Start();

		// When a sled is flagged, the list scrolls to it and preloads it and its neighbours.
		var storeItemNeedingNotification = StoreItemNeedingNotification;
		if (storeItemNeedingNotification != null)
		{
			var equipmentStoreItems = database.Cast<Sled>().Select(i => i.GetStoreItem()).ToArray();
			var index = Array.IndexOf(equipmentStoreItems, storeItemNeedingNotification);
			if (index >= 0)
			{
				ScrollToItem(index);
				PreloadItemsAtAndAroundIndex(index);
				QueueLoadOfSledAtIndex(index);
				// Before the notifications clear below, which the sleds tip still needs.
				this.ScreenRoot.SaveGame.Tutorials.Step(TutorialStep.SledShopSledDisplayed);
			}
			else
			{
				Debug.LogWarning("Couldn't find item: " + storeItemNeedingNotification.ID);
			}
		}
		
		// Sled notifications are cleared on every start, even when the flagged sled wasn't found.
		var notifications = this.ScreenRoot.SaveGame.Prefs.ItemNotifications;
		var notifiedItems = notifications.GetStoreItemsNeedingNotification("sleds");
		notifications.ClearNotificationsForStoreItems(notifiedItems);
	}
	
	private bool zoomed;
	public bool Zoomed
	{
	    get
	    {
	        return zoomed;
	    }
	    
	    set
	    {
	        // Only a real change counts. While an animation runs, only the flag changes, and the
	        // animation's completion callback reads it to decide whether to animate back.
	        if (zoomed != value)
	        {
	            zoomed = value;
	            
	            if (!animating)
	            {
	                animating = true;
	                if (zoomed)
	                {
	                    AnimateToSingleZoomedSled();
	                }
	                else
	                {
	                    AnimateToNormalSledList();
	                }
	            }
	        }
	    }
	}

	private SledItemDisplayer loadingSled;
	
	protected override void SetupCurrentItem(Item scrollable)
	{
		if (StoreItemNeedingNotification == null)	// Ignore this as we will have already preloaded the required sleds in Start().
		{
			// With no flagged sled, each sled that is shown preloads itself and its neighbours,
			// replacing whatever was still queued.
			var i = Array.IndexOf(database, scrollable);
			PreloadItemsAtAndAroundIndex(i);
		}

		CurrentSled = (Sled)scrollable;
		
	    UpdateEquippedUpgradeValues();
	    
	    SledName.text = CurrentSled.Name;
	    SledDescription.text = CurrentSled.Description;
	    
		var saveGame = this.ScreenRoot.SaveGame;
		// The sled in use shows SELECTED, an owned sled shows Use, and an unowned sled shows a
		// price or a reason; skins and upgrades stay locked for unowned sleds.
		if (saveGame.PreferencesData.CurrentSled == CurrentSled.ID)
		{
			BuyButton.gameObject.SetActive(false);
			UseButton.gameObject.SetActive(false);
			NoButtonExplanationText.gameObject.SetActive(true);
			SkinsButton.interactable = true;
			UpgradesButton.interactable = true;
			NoButtonExplanationText.text = "SELECTED";
		}
		else if (saveGame.Inventory[CurrentSled.ID] > 0)
		{
			BuyButton.gameObject.SetActive(false);
			UseButton.gameObject.SetActive(true);
			UseButton.interactable = true;
			SkinsButton.interactable = true;
			UpgradesButton.interactable = true;
			NoButtonExplanationText.gameObject.SetActive(false);
		}
		else
		{
			// No store entry gives NOT AVAILABLE FOR PURCHASE, a locked entry shows the sled's
			// availability description, and an unlocked one shows Buy with its price.
			var storeItem = CurrentSled.GetStoreItemIncludingUnavailable(null);
			var unlocked = storeItem != null && storeItem.GetUnlocked(this.ScreenRoot.SaveGame);
			
			string buttonText = null;
			if (storeItem == null)
			{
				buttonText = "NOT AVAILABLE FOR PURCHASE";
			}
			else if (!unlocked)
			{
				buttonText = CurrentSled.AvailabilityDescription;
			}
			if (buttonText != null)
			{
				BuyButton.gameObject.SetActive(false);
				UseButton.gameObject.SetActive(false);
				NoButtonExplanationText.gameObject.SetActive(true);
				NoButtonExplanationText.text = buttonText;
			}
			else
			{
				BuyButton.gameObject.SetActive(true);
				BuyButton.interactable = true;
				BuyButtonAmountText.text = storeItem.Price.ToString();
				UseButton.gameObject.SetActive(false);
				NoButtonExplanationText.gameObject.SetActive(false);
			}
			SkinsButton.interactable = false;
			UpgradesButton.interactable = false;
		}
		
		base.SetupCurrentItem(scrollable);
	}
	
	public void Use()
	{
		if (ScreenRoot != null)
		{
			ScreenRoot.SaveGame.PreferencesData.CurrentSled = CurrentSled.ID;
			// Running setup again after the preference changes switches the buttons to the
			// selected state.
			SetupCurrentItem(CurrentSled);
		}
	}
	
	public void Buy()
	{
	    var storeItem = CurrentSled.GetStoreItem();
	    if (storeItem != null && storeItem.GetUnlocked(null))
	    {
	        // The callback selects the bought sled, redraws the page, shows the displayer again so
	        // its lock state updates, and turns the purchase effect off and on so its enable logic
	        // runs again.
	        storeItem.Purchase(this.ScreenRoot.SaveGame, "sledStore").HandlePurchaseResult(this.ScreenRoot.SaveGame, () =>
	        {
	            ScreenRoot.SaveGame.PreferencesData.CurrentSled = CurrentSled.ID;
	    	    SetupCurrentItem(CurrentSled);
	            CurrentDisplayItem.GetComponent<LockableItemDisplayer>().Display(ScreenRoot.SaveGame, CurrentSled);
	            PurchaseEffect.SetActive(false);
	            PurchaseEffect.SetActive(true);
	        });
	    }
	    else
	    {
	       MessageQueue.GameMessages.QueueAlert("You weren't supposed to be able to press this button; it doesn't work.", "Alert", null, "OK"); 
	    }
	}
	
	public void UpdateEquippedUpgradeValues()
	{
		float currentSpeed, currentSpeedUpgrade, currentSpin, currentSpinUpgrade, currentExtra, currentTread, currentGas;
        CurrentSled.GetStats(this.ScreenRoot.SaveGame, out currentSpeed, out currentSpeedUpgrade, out currentSpin, out currentSpinUpgrade, out currentExtra, out currentTread, out currentGas);
		
		float allMaxSpeed, allMaxSpeedUpgrade, allMaxSpin, allMaxSpinUpgrade, allMaxExtra, allMaxTread, allMaxGas;
		Catalog.Instance.GetAllMaxSledStats(out allMaxSpeed, out allMaxSpeedUpgrade, out allMaxSpin, out allMaxSpinUpgrade, out allMaxExtra, out allMaxTread, out allMaxGas);
		
		// Each bar is the sled's stat over the catalog's highest. Speed and spin add upgrades on
		// both sides, so 6 plus 2 against 10 plus 6 fills half.
		Speed.fillAmount = (currentSpeed + currentSpeedUpgrade) / (allMaxSpeed + allMaxSpeedUpgrade);
		Spin.fillAmount = (currentSpin + currentSpinUpgrade) / (allMaxSpin + allMaxSpinUpgrade);
		Tread.fillAmount = currentTread / allMaxTread;
		Gas.fillAmount = currentGas / allMaxGas;
	}
	
	private void PreloadItemsAtAndAroundIndex(int index)
	{
		// Clearing the queue drops neighbours still pending from an earlier page, but a load
		// already running carries on.
		queue.Clear();
		
		// Load other sleds in the array to avoid pops.
		// Load a[index] first, then index + 1, then index - 1.
		QueueLoadOfSledAtIndex(index);
		if (index + 1 < database.Length)
		{
			QueueLoadOfSledAtIndex(index + 1);
		}
		if (index > 0)
		{
			QueueLoadOfSledAtIndex(index - 1);
		}
	}
	
	private void QueueLoadOfSledAtIndex(int index)
	{
		// Only one sled loads at a time: with none loading this one starts now, with LoadNextSled
		// as its completion callback; otherwise it waits in the queue.
		if (loadingSled == null)
		{
			loadingSled = displayItems[index].GetComponent<SledItemDisplayer>();
			loadingSled.Load(LoadNextSled);
		}
		else
		{
			queue.Enqueue(displayItems[index].GetComponent<SledItemDisplayer>());
		}
	}
	
	private void LoadNextSled()
	{
		if (queue.Count > 0 && this)	// Don't call LoadNextSled if the ScrollView has been destroyed.
		{
			loadingSled = queue.Dequeue();
			loadingSled.Load(LoadNextSled);
		}
		else
		{
			// Clearing loadingSled lets the next queued request start at once.
			loadingSled = null;
		}
	}
	
	private bool animating;
	
	private Vector2[] OriginalSledPositions;
	private Vector3 OriginalSledScale;
	
	private void AnimateToSingleZoomedSled()
	{
		// Snapping and scrolling stop so the scroller can't move sleds while their positions
		// animate.
		this.GetComponent<ScrollSnap>().StopSnapping();
		ScrollController.enabled = false;

		if (OriginalSledPositions == null)
		{
			OriginalSledPositions = new Vector2[displayItems.Length];
		}
		// Positions are recorded on every zoom, so the return restores the layout as it was just
		// before zooming.
		for (int i = 0; i < OriginalSledPositions.Length; i++)
		{
			OriginalSledPositions[i] = displayItems[i].GetComponent<RectTransform>().anchoredPosition;
		}
		OriginalSledScale = displayItems[displayItemOffset].transform.localScale;
		
		var zoomedSledSize = PrototypeSledSize.rect.size;
		var zoomedSled = displayItems[displayItemOffset];

		var zoomedSledContainerSize = ZoomedSledArea.rect.size;
		// The largest uniform scale that fits the prototype sled size inside the zoom area; a 200
		// by 100 sled in a 600 by 200 area scales by 2.
		var zoomFactor = Mathf.Min(zoomedSledContainerSize.x / zoomedSledSize.x, zoomedSledContainerSize.y / zoomedSledSize.y);

		// Calculate the zoomed background's position relative to the sleds pane.
		var originalParent = ZoomedSledArea.transform.parent;
		// Reparenting for a moment with the world position kept gives the zoom area's anchored
		// position in the sleds' own space, which becomes the zoomed sled's target.
		ZoomedSledArea.transform.SetParent(displayItems[0].transform.parent, true);
		Vector2 site = ZoomedSledArea.anchoredPosition;
		ZoomedSledArea.transform.SetParent(originalParent, true);

		var actions = new List<IAction>();
		actions.Add(new ScaleAction(zoomedSled.transform, AnimationTime, OriginalSledScale, OriginalSledScale * zoomFactor));
		actions.Add(new Move2DAction(zoomedSled.GetComponent<RectTransform>(), AnimationTime, OriginalSledPositions[displayItemOffset], site));
		
		// Sleds before the current one slide left by half the screen root's width, and sleds after
		// it slide right by the same amount.
		var containerWidth = this.ScreenRoot.GetComponent<RectTransform>().rect.width;
		var offScreenDistance = containerWidth * 0.5f;
		for (int i = 0; i < displayItems.Length; i++)
		{
			if (i == displayItemOffset)
			{
				continue;
			}
			var newPos = (Vector3)OriginalSledPositions[i];
			if (i < displayItemOffset)
			{
				newPos.x -= offScreenDistance;
			}
			else
			{
				newPos.x += offScreenDistance;
			}
			actions.Add(new Move2DAction(displayItems[i].GetComponent<RectTransform>(), AnimationTime, OriginalSledPositions[i], OriginalSledPositions[i], (Vector2)newPos));
		}
		
		// When all moves finish, a zoom that was turned off in the meantime animates straight
		// back; otherwise animating clears.
		this.AddAction(new CompositeAction(actions).ThenRun(() =>
		{
			if (!zoomed)
			{
				AnimateToNormalSledList();
			}
			else
			{
				animating = false;
			}
		}));
	}
	
	private void AnimateToNormalSledList()
	{
		var actions = new List<IAction>();
		for (int i = 0; i < displayItems.Length; i++)
		{
			var currentPosition = displayItems[i].GetComponent<RectTransform>();
			// Every sled returns from where it is now to its recorded position, and the zoomed
			// sled scales back to its recorded scale.
			actions.Add(new Move2DAction(displayItems[i].GetComponent<RectTransform>(), AnimationTime, currentPosition.anchoredPosition, OriginalSledPositions[i], OriginalSledPositions[i]));
		}
		actions.Add(new ScaleAction(displayItems[displayItemOffset].transform, AnimationTime, OriginalSledScale));
		
		// If zoom was turned on again during the return, the list zooms once more; otherwise
		// scrolling is re-enabled and the list snaps to a page.
		this.AddAction(new CompositeAction(actions).ThenRun(() =>
		{
			if (zoomed)
			{
				AnimateToSingleZoomedSled();
			}
			else
			{
				animating = false;
				ScrollController.enabled = true;
				this.GetComponent<ScrollSnap>().SnapToPage();
			}
		}));
	}
}
