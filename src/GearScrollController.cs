/*
 * Drives the gear carousel. The base scroller supplies Gear items, and SetupCurrentItem switches
 * the panel between owned states (Owned or Selected) and locked states (lock text plus an optional
 * Buy button). BuyGear either opens the coin store or runs a real-money purchase, freezing
 * scrolling and the buy button until a result arrives. UseGear stores the choice in preferences.
 * Both act on currentGear, which SetupCurrentItem sets.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Easyception;
using Rebar;
using Rebar.Util;

public class GearScrollController : GameMenuScrollController 
{
	protected override Type DatabaseType {
		get {
			return typeof(Gear);
		} 
	}

	public Text Locked;
	public GameObject Buy;
	public GameObject Owned;
	public GameObject Selected;
	public Text NameText;
	public GameObject PurchaseEffect;
	public GameObject SpecialMechanics;
	public Text SpecialMechanicsTitle;
	public Text SpecialMechanicsText;

	protected override string InitialItemID {
		get {
			return ScreenRoot.SaveGame.PreferencesData.SelectedGear;
		}
	}

	Type ItemType;
	Gear currentGear;

	protected override void SetupCurrentItem (Rebar.Config.Item scrollable)
	{
		SaveGame saveGame = (ScreenRoot != null) ? ScreenRoot.SaveGame : null;

		currentGear = (Gear)scrollable;
		NameText.text = currentGear.Name;

		// An inventory count above zero means the gear is owned; with no save game, every item is
		// treated as locked.
		if(saveGame != null && saveGame.Inventory[currentGear.ID] > 0)
		{
			Buy.SetActive(false);
			Locked.gameObject.SetActive(false);

			if(saveGame.Prefs.CurrentGear == currentGear.ID)
			{
				Owned.SetActive(false);
				Selected.SetActive(true);
			}
			else
			{
				Owned.SetActive(true);
				Selected.SetActive(false);
			}
		}
		else
		{
			Locked.gameObject.SetActive(true);
			
			EvaluatorVariables variables = new EvaluatorVariables();
			ScreenRoot.SaveGame.AddToContext(variables);
			
			// Availability is evaluated against variables taken from the save game. A zero result
			// shows AvailabilityDescription; otherwise UnlockDescription is shown.
			bool isAvailable = currentGear.Available(variables).IsNonZero();
			
			if(!isAvailable)
			{
				Locked.text = currentGear.AvailabilityDescription;
			}
			else
			{
				Locked.text = currentGear.UnlockDescription;
			}
			
			Rebar.Config.StoreItem storeItem = currentGear.GetStoreItem(ScreenRoot.SaveGame);
			
			// A price label appears only for purchasable, available gear that has a store item;
			// while its product is invalid the label reads Loading... instead.
			bool hasStoreItem = currentGear.Purchasable && isAvailable && storeItem != null;
			
			string buyText = null;
			
			if(hasStoreItem)
			{
				buyText = !storeItem.HasInvalidProduct() ? storeItem.DisplayPrice : "Loading...";
			}
			else if(ItemIsInCoinStore(storeItem))
			{
				buyText = "GO!";
			}
			Buy.GetComponentInChildren<Text>(true).text = buyText;
			Buy.SetActive(!string.IsNullOrEmpty(buyText));
			Owned.SetActive(false);
			Selected.SetActive(false);
		}

		if (!string.IsNullOrEmpty (currentGear.SpecialMechanicText)) 
		{
			SpecialMechanics.gameObject.SetActive (true);

			SpecialMechanicsTitle.text = currentGear.SpecialMechanicTitle;
			SpecialMechanicsText.text = currentGear.SpecialMechanicText;
		}
		else
		{
			SpecialMechanics.gameObject.SetActive(false);
		}

		base.SetupCurrentItem(scrollable);
	}

	public bool ItemIsInCoinStore(Rebar.Config.StoreItem item)
	{
		// Tags is searched for the exact string; a null item counts as not in the coin store.
		return item != null && System.Array.IndexOf<string>(item.Tags, "catcash") >= 0;
	}

	public void BuyGear()
	{
		Rebar.Config.StoreItem storeItem = currentGear.GetStoreItem(ScreenRoot.SaveGame);

		if(ItemIsInCoinStore(storeItem))
		{
			ScreenRoot.OpenCoinStore("GearScreen");
		}
		else if(storeItem != null && !storeItem.HasInvalidProduct())
		{

		    Button buyButton = Buy.GetComponent<Button>();
			// Scrolling and the buy button stay disabled until one of the two callbacks below
			// restores them, so the shown item cannot change mid-purchase.
			this.ScrollController.enabled = false;
			buyButton.interactable = false;
        
			storeItem.Purchase(ScreenRoot.SaveGame, "GearScreen").HandlePurchaseResult(ScreenRoot.SaveGame, ()=>
			{
				buyButton.interactable = true;
				this.ScrollController.enabled = true;
				SetupCurrentItem(currentGear);
                // On success, the tile picked by ModulusArrayIndex from displayItemOffset and
                // displayItemCount is tinted white. PurchaseEffect is deactivated before being
                // activated, so the activation takes effect even if it was already on.
                displayItems[this.ModulusArrayIndex(displayItemOffset, displayItemCount)].GetComponent<Image>().color = Color.white;
                PurchaseEffect.SetActive(false);
                PurchaseEffect.SetActive(true);
			}, () => 
			{
				buyButton.interactable = true;
				this.ScrollController.enabled = true;
			});
		}
	}

	public void UseGear()
	{
		// Redrawing after the preference change moves this item from Owned to Selected.
		ScreenRoot.SaveGame.Prefs.SetCurrentGear(currentGear.ID, false);
		SetupCurrentItem(currentGear);
        SoundManager.PlaySound(SoundEffect.UISwitchGear);
	}
}
