using System;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;

/// <summary>
/// Sign-in dialog, login, then account linking and sync. runWhenFlowCompletes is called once the
/// flow ends.
/// </summary>
public class FacebookSigninFlow
{
	private SaveGame saveGame;
	private ScenePrefabDialogMessage waitMessage = null;
	private MessageQueue Queue;
	private FacebookSigninDialogManager.FacebookDialogCompleteCallback runWhenFlowCompletes;

	public FacebookSigninFlow(SaveGame saveGame, MessageQueue queue, 
		FacebookSigninDialogManager.FacebookDialogCompleteCallback runWhenFlowCompletes)
	{
		this.saveGame = saveGame;
		Queue = queue;
		if (Queue == null) {
			Queue = MessageQueue.GameMessages;
		}
		this.runWhenFlowCompletes = runWhenFlowCompletes;
	}

	public void StartFlow()
	{
		Queue.QueueMessage(new ScenePrefabDialogMessage("SignInDialog", null), SignInDialogCallback);
	}
		
	public void StartFlowAfterUserChoosesToSignIn() {
		// If the login is still not done, and we are not in the process of logging in
		switch (IdentityProviderFacebook.Instance.AuthenticationState) {
			case IdentityProvider.State.NotAuthenticated:
				// On failure the dialog choice runs again from scratch, so the user sees whichever
				// dialog fits the state then.
				DoLoginWithProgressDialog(() => 
				            FacebookSigninDialogManager.DisplayFacebookDialog(saveGame, Queue, runWhenFlowCompletes));
				break;
			case IdentityProvider.State.Authenticated:
				// Profile changed, log out first and log in again once the logout has finished.
				IdentityProviderFacebook.Instance.Logout((p, m) => {
					// If logout did not reach NotAuthenticated, stop with an error and end the
					// flow instead of logging in.
					if (IdentityProviderFacebook.Instance.AuthenticationState != IdentityProvider.State.NotAuthenticated)
					{
						Queue.QueueMessage(
							new DialogMessage("Unexpected error. Try again later."), null);
						FacebookSigninDialogManager.DoCallback(runWhenFlowCompletes);
						return;
					}
										
					DoLoginWithProgressDialog(() => 
				            FacebookSigninDialogManager.DisplayFacebookDialog(saveGame, Queue, runWhenFlowCompletes));
					});
				break;
			default:
				Queue.QueueMessage(
					new DialogMessage("Unexpected error. Try again later."), null);
				FacebookSigninDialogManager.DoCallback(runWhenFlowCompletes);
				break;
		}
	}
	
	private void SignInDialogCallback(MessageQueue.MessageResult result)
	{
		if (result.Result == DialogResult.Yes)
		{
			StartFlowAfterUserChoosesToSignIn();
		} else if (result.Result == DialogResult.No) {
			FacebookSigninDialogManager.DoCallback(runWhenFlowCompletes);
		}
	}
	
	// Displays a spinning icon until login is attempted, then disappears; on failure it brings the last dialog back.
	public void DoLoginWithProgressDialog(Action reshowLastDialog, Action runAfterSyncing = null) {
		// Inform that a login is about to be finished, and a save will be happening.
		ObleViaSaveManager.Instance.SaveData(false, false, false, null);
		
		// Should display a "Hold on" dialog.
		waitMessage = new ScenePrefabDialogMessage("WaitDialog", (loadedObject) => {
						var dialog = loadedObject.GetComponent<WaitDialog>();
						dialog.Title = "SIGNING IN...";
						dialog.CancelButtonVisible = false;
		});
		// Kept in waitMessage so HideProgressDialog can take it off the queue later.
		Queue.QueueMessage(waitMessage, null);
		IdentityProviderFacebook.Instance.Login((provider, error) => {
			// Failure is judged by the Authenticated flag, not by the error. No error means an
			// unknown failure, and a user cancel reshows the dialog with no message.
			if (!IdentityProviderFacebook.Instance.Authenticated) {
				// Something went wrong on Facebook's side.
				HideProgressDialog();
				
				string errorMessage = null;
				if (error != null) {
					if (error != IdentityProviderError.UserCanceled) {
						errorMessage = error.Value.GetErrorMessage();
					} // else, the user canceled, so no message is shown.
				} else {
					errorMessage = "Unexpected error. Try again later.";		
				}
				if (errorMessage != null) {
					// Closing the error message brings back the previous dialog.
					Queue.QueueMessage(new DialogMessage(errorMessage), (result) => reshowLastDialog());
				} else {
					reshowLastDialog();
				}
			} else {			
				// Success.
				// Now link the account and sync.
				ObleViaSaveManager.Instance.LinkAccount(IdentityProviderFacebook.Instance, (synclResult) => {
					// The wait dialog goes away before any sync error appears.
					HideProgressDialog();
					if (synclResult == AbstractSaveManager.SyncResult.Error || synclResult == AbstractSaveManager.SyncResult.Failed)
					{
						// Sync errors go to the system queue; sign-in stands and the flow still
						// completes.
						MessageQueue.SystemMessages.QueueMessage(
							new DialogMessage("Sign in was successful, but there was an error communicating with the sync server. Check your internet connection and try again."), null);
					}
					
					if (runAfterSyncing != null) {
						runAfterSyncing ();
					}
					
					// Runs after runAfterSyncing, whatever the sync result.
					FacebookSigninDialogManager.DoCallback(runWhenFlowCompletes);
				});
			}
		});
	}
	
	private void HideProgressDialog() {
		// Clearing waitMessage makes a second hide do nothing.
		if (waitMessage != null) {
			Queue.Remove(waitMessage, DialogResult.Dismissed, null);
			waitMessage = null;
		}
	}
}
