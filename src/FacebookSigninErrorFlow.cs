/*
 * Runs the dialog sequence for when the save game's Facebook link and the current sign-in
 * disagree. StartFlow queues the sign-back-in dialog. Its answer either hands off to
 * FacebookSigninFlow, finishes the flow, or queues a confirmation. That confirmation may loop back
 * to StartFlow or, when switching accounts, reset the game and restart the dispatcher.
 * switchAccount decides both the wording and what confirming does.
 */
using UnityEngine;

public class FacebookSigninErrorFlow
{
	private SaveGame saveGame;
	private bool switchAccount;
	private MessageQueue Queue;
	private FacebookSigninDialogManager.FacebookDialogCompleteCallback runWhenFlowCompletes;

	public FacebookSigninErrorFlow(SaveGame saveGame, bool switchAccount, 
		MessageQueue queue, FacebookSigninDialogManager.FacebookDialogCompleteCallback runWhenFlowCompletes)
	{
		this.saveGame = saveGame;
		this.switchAccount = switchAccount;
		Queue = queue;
		// A null queue falls back to the shared game message queue.
		if (Queue == null) {
			Queue = MessageQueue.GameMessages;
		}
		this.runWhenFlowCompletes = runWhenFlowCompletes;
	}

	public void StartFlow() {
		Queue.QueueMessage(new ScenePrefabDialogMessage("SignBackInDialog", 
		                                                (loadedObject) => {
															var dialog = loadedObject.GetComponent<SignInErrorDialog>();
															dialog.ProfileName = saveGame.Identity.IdentityName ?? "Unknown Profile";
				                                            dialog.LastSynced = ObleViaSaveManager.Instance.LastSync;
															dialog.DontLoginOptionTitle = !this.switchAccount ? "Continue without saving" : "Switch Account";
														}), SignBackInCallback);
	}

	private void SignBackInCallback(MessageQueue.MessageResult result) {
		if (result.Result == DialogResult.Yes)
		{
			new FacebookSigninFlow(saveGame, Queue, runWhenFlowCompletes).StartFlowAfterUserChoosesToSignIn();
		} else if (result.Result == DialogResult.Destroyed) {
			// A destroyed dialog ends the flow without asking for confirmation.
			FacebookSigninDialogManager.DoCallback(runWhenFlowCompletes);
		} else {
			// Any other answer asks the user to confirm before giving up on signing in.
			Queue.QueueMessage(new ScenePrefabDialogMessage("ConfirmDialog", 
				(loadedObject) => {
						var dialog = loadedObject.GetComponent<ConfirmDialog>();
						if (switchAccount) {
							dialog.CriticalMessage = "Your unsaved progress will be lost.";
							dialog.Message = "Are you sure you want to switch accounts?";
						} else {
							dialog.CriticalMessage = "Your data won't be backed up.";
							dialog.Message = "Are you sure you want to continue without saving?";
						}
			}), ConfirmCallback);
		}
	}

	private void ConfirmCallback(MessageQueue.MessageResult result) {
		if (result.Result == DialogResult.Yes)
		{
			if (switchAccount) {
				ObleViaSaveManager.Instance.SignOutAndResetGame();
			
				// This runs deferred with zero delay, and the lambda reads CurrentSaveGame only
				// when it runs, so the dispatcher sees whatever save is current after the sign-out
				// and reset.
				Rebar.Util.ThreadingUtil.Instance.RunLater(() => 
					FacebookSigninDialogManager.DisplayFacebookDialog(ObleViaSaveManager.Instance.CurrentSaveGame, Queue, runWhenFlowCompletes), 0.0f);
			} else {
				FacebookSigninDialogManager.DoCallback(runWhenFlowCompletes);
			}

		} else if (result.Result == DialogResult.Dismissed) {
			FacebookSigninDialogManager.DoCallback(runWhenFlowCompletes);
		} else {
			// Declining to continue without saving returns to the sign-back-in dialog, while
			// declining a switch ends the flow.
			if (!switchAccount) {
				StartFlow();
			} else {
				FacebookSigninDialogManager.DoCallback(runWhenFlowCompletes);
			}
		}
	}
}
