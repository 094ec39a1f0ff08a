/*
 * Runs the sign-out dialog sequence. The player confirms, the game saves while a cancellable wait
 * dialog shows, and then the flow signs out, resets the game and reopens the Facebook sign-in
 * dialog. Every early exit passes runWhenFlowCompletes to FacebookSigninDialogManager.DoCallback:
 * declining, cancelling, a save conflict, or backing out after a failed save. waitMessage is the
 * state shared by the save callback and the cancel handler, and it becomes null once the wait
 * dialog is cancelled or hidden.
 */
using UnityEngine;
using Rebar;
using Rebar.Util;
using Rebar.Saving;

public class FacebookSignoutFlow
{
    private ScenePrefabDialogMessage waitMessage;
    private MessageQueue Queue;
    private FacebookSigninDialogManager.FacebookDialogCompleteCallback runWhenFlowCompletes;

    public FacebookSignoutFlow(SaveGame saveGame, MessageQueue queue, FacebookSigninDialogManager.FacebookDialogCompleteCallback runWhenFlowCompletes)
    {
        // A null queue falls back to the game message queue.
        if (queue == null)
        {
            this.Queue = MessageQueue.GameMessages;
        }
        else
        {
            this.Queue = queue;
        }

        this.runWhenFlowCompletes = runWhenFlowCompletes;
    }

    public void StartFlow()
    {
        // Present a dialog confirming the user wants to logout
        Queue.QueueMessage(new ScenePrefabDialogMessage("SwitchAccountDialog", null), SwitchAccountDialogCallback);
    }

    void SwitchAccountDialogCallback(MessageQueue.MessageResult result)
    {
        // Only Yes continues, and any other result ends the flow.
        if (result.Result == DialogResult.Yes)
        {
            SaveGameThenSignOut();
        }
        else
        {
            FacebookSigninDialogManager.DoCallback(runWhenFlowCompletes); // call to the Manager to finish up
        }
    }

    void SaveGameThenSignOut()
    {
        // Display wait popup
        waitMessage = new ScenePrefabDialogMessage("WaitDialog", delegate(GameObject loadedObject) {
            WaitDialog dialog = loadedObject.GetComponent<WaitDialog>();
            dialog.CancelButtonVisible = true;
            dialog.Title = "SIGNING OUT...";
            dialog.Message = "Saving game...";
        });

        // CancelSignOut receives the wait dialog's result.
        Queue.QueueMessage(waitMessage, CancelSignOut);

        // Save the game before signing out
        AbstractSaveManager.SaveResult saveResult = ObleViaSaveManager.Instance.SaveData(true, false, false, (syncResult) =>
        {
            // Make sure the dialog hasn't been closed...
            if (waitMessage == null)
            {
                // The wait dialog was cancelled or hidden, so the flow has already ended and the
                // save result is ignored.
                return;
            }

            switch (syncResult)
            {
                case AbstractSaveManager.SyncResult.Success:
                    FinishSignOut();
                    break;
                // A conflict ends the flow without signing out.
                case AbstractSaveManager.SyncResult.Conflict:
                    HideProgressDialog();
                    FacebookSigninDialogManager.DoCallback(runWhenFlowCompletes);
                    break;
                case AbstractSaveManager.SyncResult.Failed:
                case AbstractSaveManager.SyncResult.Error:
                    // After a failed save the player picks Logout or Cancel. Logout then needs a
                    // second confirmation about losing unsaved progress, and any refusal ends the
                    // flow.
                    Queue.QueueMessage(new DialogMessage("An error occurred while saving and your game was not saved.", "Game not saved", "Logout", "Cancel"), (result) =>
                    {
                        if (result.Result == DialogResult.Yes)
                        {
                            Queue.QueueMessage(new ScenePrefabDialogMessage("ConfirmDialog", delegate(GameObject confirmObject)
                            {
                                ConfirmDialog dialog = confirmObject.GetComponent<ConfirmDialog>();
                                dialog.CriticalMessage = "Your unsaved progress will be lost.";
                                dialog.Message = "Are you sure you want to continue sign out?";
                            }), confirmResult => {
                                if (confirmResult.Result == DialogResult.Yes)
                                {
                                    FinishSignOut();
                                }
                                else
                                {
                                    FacebookSigninDialogManager.DoCallback(runWhenFlowCompletes);
                                }
                            });
                        }
                        else
                        {
                            FacebookSigninDialogManager.DoCallback(runWhenFlowCompletes);
                        }
                    });
                    HideProgressDialog();
                    break;
            }
        });

        // When SaveData reports nothing to save, sign-out goes ahead at once.
        if (saveResult == AbstractSaveManager.SaveResult.NotRequired)
        {
            // No actual errors or conflicts
            FinishSignOut();
        }
    }

    private void CancelSignOut(MessageQueue.MessageResult result)
    {
        // Only Cancel ends the flow here. A Dismissed result, which HideProgressDialog uses, is
        // not acted on, so the flow does not complete twice.
        if (result.Result == DialogResult.Cancel)
        {
            waitMessage = null;
            // Player has cancelled, user not signed in
            FacebookSigninDialogManager.DoCallback(runWhenFlowCompletes);
        }
    }

    void HideProgressDialog()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
        if (waitMessage != null)
        {
            Queue.Remove(waitMessage, DialogResult.Dismissed);
            waitMessage = null;
        }
    }

    void FinishSignOut()
    {
        HideProgressDialog();
        NotificationCenter.DefaultCenter.RemoveObserver(this);
        ObleViaSaveManager.Instance.SignOutAndResetGame();
        // The sign-in dialog is shown later through RunLater, after the reset. It takes over
        // runWhenFlowCompletes, so the flow ends through that dialog.
        ThreadingUtil.Instance.RunLater(() =>
        {
            FacebookSigninDialogManager.DisplayFacebookDialog(ObleViaSaveManager.Instance.CurrentSaveGame, Queue, runWhenFlowCompletes);
        });
    }
}
