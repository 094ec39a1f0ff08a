/*
 * A queueable message that instantiates a Dialog prefab under MessageQueue.DialogRoot and reports
 * the dialog's result back to its queue.
 */
using UnityEngine;
using System.Collections;
using Rebar.Util;
using Rebar;

public class ScenePrefabDialogMessage : IQueueableMessage
{
    private string PrefabName;
    private System.Action<GameObject> ConfigureCallback;
    private Dialog loadedDialog;
    private int hiddenCount;

    public ScenePrefabDialogMessage(string prefabName, System.Action<GameObject> configureCallback)
    {
        PrefabName = prefabName;
        ConfigureCallback = configureCallback;
    }

    void IQueueableMessage.Show()
    {
        PrefabLoader.Load(PrefabName, delegate (GameObject gameObject)
        {
            gameObject = Object.Instantiate(gameObject);
            gameObject.transform.SetParent(MessageQueue.DialogRoot.transform, false);

            if(ConfigureCallback != null)
            {
                ConfigureCallback(gameObject);
            }

            loadedDialog = gameObject.GetComponent<Dialog>();
            loadedDialog.Callback = DismissedCallback;

            // hiddenCount counts Hide calls made before loading finished. One is consumed here,
            // and the new dialog is dismissed at once.
            if(hiddenCount > 0)
            {
                hiddenCount--;
                ((IQueueableMessage)this).Hide();
            }
        }, false);
    }

    void IQueueableMessage.Hide()
    {
        if (loadedDialog != null)
        {
            // The callback is cleared first, so hiding does not report a dismissal to the queue
            // and the message stays queued.
            loadedDialog.Callback = null;
            loadedDialog.Dismiss();
            loadedDialog = null;
        }
        else
        {
            hiddenCount++;
        }
    }

    string IQueueableMessage.ID
    {
        // MessageQueue.Remove finds messages by this ID, so among messages that share a prefab
        // name, the earliest queued one is removed.
        get { return PrefabName; }
    }

    public IQueueableMessageDisplayer Queue { get; set; }

    private void DismissedCallback(Dialog dialog, DialogResult result)
    {
        loadedDialog.Callback = null;
        loadedDialog = null;
        Queue.MessageDismissed(this, result);
    }
}
