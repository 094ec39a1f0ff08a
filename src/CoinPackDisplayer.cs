/*
 * Shows one store item as a coin pack and runs its purchase. Start looks the item up by
 * StoreItemID and fills the labels through UpdateDisplay. When the price is not yet available,
 * UpdateDisplay subscribes to the product-loaded notification, and ProductLoaded calls it again.
 * Buy relies on the item found in Start and on the controller's save game and store source.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar.Config;
using Rebar.Saving;

public class CoinPackDisplayer : MonoBehaviour
{
	public CoinPacksMenuController Controller;
	public string StoreItemID;
	public Text Name;
	public Text Quantity;
	public Text TrustFundTimeText;
	public Text Price;
	public Button BuyButton;

	private StoreItem item;

	void	Start()
	{
		item = Catalog.Instance.Store.Get(StoreItemID);
		UpdateDisplay();
	}

	void	UpdateDisplay()
	{
		// Drop any earlier subscription first, so repeated refreshes never stack observers for the
		// same notification.
		Rebar.Util.NotificationCenter.DefaultCenter.RemoveObserver(this, "InAppPurchaseProductLoaded");

		if (item == null)
		{
			Debug.LogError("Unable to find store item with identifier: "+StoreItemID);
			// Hides the whole pack when the identifier does not resolve, so Buy can never run with
			// a null item.
			gameObject.SetActive(false);
			return;
		}

		Name.text = item.Name;

		StoreItemBundle bundle = item as StoreItemBundle;
		if (bundle != null)
		{
			Quantity.text = bundle.QuantityDescription;

			AwardEntryTrustFund trustFund = bundle.Contents.GetTrustFund(CurrencyType.Premium);
			if (trustFund != null && TrustFundTimeText)
			{
				// Shows how many days the premium trust fund takes to pay out, as Amount divided
				// by AmountPerDay rounded up.
				TrustFundTimeText.text = "OVER "+Mathf.CeilToInt(trustFund.Amount / trustFund.AmountPerDay) + " DAYS";
			}
		}
		else
		{
			Quantity.text = "1";
		}

		InAppPurchase product = item.Product;
		if (product == null || product.Validity != InAppPurchaseValidity.Valid)
		{
			Price.text = "Try later";    
			// Leaves a placeholder price and waits for the load notification, whose handler
			// refreshes the whole display.
			Rebar.Util.NotificationCenter.DefaultCenter.AddObserver(ProductLoaded, "InAppPurchaseProductLoaded", item.Product);
		}
		else
		{
			Price.text = product.Product.FormattedPrice;
		}
	}

	void	ProductLoaded(Rebar.Util.Notification note)
	{
		UpdateDisplay();
	}

	void	RestoreBuyButton()
	{
		BuyButton.interactable = true;
	}

	public void	Buy()
	{
		// Blocks repeat taps while the purchase is pending; all three result callbacks turn the
		// button back on.
		BuyButton.interactable = false;
		IPurchaseResult result = item.Purchase(Controller.SaveGame, Controller.StoreSource, 1);
		result.HandlePurchaseResult(Controller.SaveGame, () =>
		{
			RestoreBuyButton();
			MoneyTreeDialog.ShowForGame(Controller.SaveGame);

			StoreItemBundle bundle = item as StoreItemBundle;
			if (bundle != null)
			{
				AwardData contents = bundle.Contents;

				// Give currency and show flying coins
				AwardEntryCurrency currency = contents.GetCurrency(CurrencyType.Premium);
				if (currency != null)
				{
					UIController.AwardedCurrencyDuringUI((int)currency.Amount, this.transform.position);
	
					// Add a delay for flying coins
					MessageQueue.GameMessages.QueueMessage(new InvisibleActionMessage(1.575f));
				}

				// Show item unlocks
				foreach (AwardEntryInventory inventory in contents.GetInventory())
				{
					// Only a count of exactly one announces an unlock, so items the player already
					// had are not announced again.
					if (Controller.SaveGame.Inventory[inventory.ItemID] == 1)
					{
						InventoryItem inventoryItem = Catalog.Instance.Inventory.Get(inventory.ItemID);
						if (inventoryItem != null)
						{
							MessageQueue.GameMessages.QueueItemUnlock(inventoryItem);
						}
					}
				}
			}
		}, RestoreBuyButton, RestoreBuyButton);
	}
}
