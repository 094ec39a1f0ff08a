/*
 * Dialog for entering a promo code. Yes either sends the code or, after a failure, returns from
 * the error view to the entry field. A successful code closes the dialog and then announces any
 * unclaimed transactions, and the static ClaimUnclaimedTransactions can also be called on its own.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar;
using Rebar.Saving;
using Rebar.Config;
using System.Collections.Generic;

public class RedeemCodeDialog : Dialog
{
	public InputField Code;
	public Text Title;

	private bool ShowingErrorMessage;
	private SaveGame SaveGame;

	public void	Initialize(SaveGame saveGame)
	{
		this.SaveGame = saveGame;
	}

	public override void Yes()
	{
		// While an error is on screen, Yes only restores the code entry view and no lookup is made.
		if (ShowingErrorMessage)
		{
			Code.gameObject.SetActive(true);
			MessageBox.gameObject.SetActive(false);
			
			Title.text = "REDEEM CODE";

			ShowingErrorMessage = false;
			return;
		}

		SaveGame.PromoCodes.HandleCode(Code.text, (result) =>
		{
			// The result can arrive after the dialog has closed, and then it is ignored.
			if (Dismissed) return;

			if (result == PromoCodeResult.Success)
			{
				SaveGame.Tutorials.SetHasSeenTutorial(Tutorial.RedeemCode, true);
				base.Yes();

				// Runs after the dialog is closed, so the reward alerts are queued behind it.
				ClaimUnclaimedTransactions(SaveGame);
			}
			else
			{
				// Replaces the input with the error text; the next Yes restores it.
				Code.gameObject.SetActive(false);
				MessageBox.gameObject.SetActive(true);
				MessageBox.text = result.GetErrorMessage();
				Title.text = result.GetErrorTitle();

				ShowingErrorMessage = true;
			}
		});
	}

	public static void	ClaimUnclaimedTransactions(SaveGame saveGame)
	{
		List<TransactionData> transactions = saveGame.Transactions.GetUnclaimedTransactions();
		foreach (TransactionData transaction in transactions)
		{
			// A per-iteration copy so each callback claims its own transaction, whatever the
			// foreach capture rules.
			TransactionData thisTransaction = transaction;

			MessageQueue.MessageCallback callback = (result2) =>
			{
				// A transaction is claimed only when its alert is dismissed, so it stays unclaimed
				// until the player sees it.
				saveGame.Transactions.ClaimTransaction(thisTransaction);
			};
			MessageQueue.GameMessages.QueueAlert("You got "+transaction.Contents.GetDisplayString(true)+"!", "Alert", callback, "OK");
		}
	}
}
