/*
 * A queueable message that loads a prefab whose component is itself an IQueueableMessage, and acts
 * as that inner message's queue. Once loaded, Show and Hide are forwarded to the inner message.
 * Its dismissal is passed up to the real queue, and the next Show loads the prefab again.
 */
using UnityEngine;
using System.Collections;
using Rebar.Util;
using Rebar;
using System.Collections.Generic;

public class ScenePrefabMessage : IQueueableMessage, IQueueableMessageDisplayer
{
    private string PrefabName;
    private string DialogID;
    private System.Action<GameObject> ConfigureCallback;
    private IQueueableMessage loadedMessage;
    private int hiddenCount;

    public IQueueableMessage LoadedMessage
    {
        get { return loadedMessage; }
    }

    public ScenePrefabMessage(string prefabName, System.Action<GameObject> configureCallback)
    {
        PrefabName = prefabName;
        // Without an explicit dialogID, the prefab name doubles as the ID used for queue lookups.
        DialogID = prefabName;
        ConfigureCallback = configureCallback;
    }

    public ScenePrefabMessage(string prefabName, string dialogID, System.Action<GameObject> configureCallback)
    {
        PrefabName = prefabName;
        DialogID = dialogID;
        ConfigureCallback = configureCallback;
    }

    void IQueueableMessage.Show()
    {
        if (loadedMessage == null)
        {
            PrefabLoader.Load(PrefabName, delegate (GameObject gameObject)
            {
                if (gameObject != null)
                {
                    gameObject = (GameObject)Object.Instantiate(gameObject);
                    loadedMessage = (IQueueableMessage)gameObject.GetComponent(typeof(IQueueableMessage));
                }

                // A missing prefab, or one without such a component, is only logged and nothing is
                // shown.
                if (loadedMessage == null)
                {
                    Debug.LogWarning("No component on the loaded gameObject implements IQueueableMessage");
                    return;
                }

                gameObject.transform.parent = MessageQueue.DialogRoot.transform;

                // Configuration runs after parenting, and before the inner message is bound to
                // this wrapper and shown.
                if (ConfigureCallback != null)
                {
                    ConfigureCallback(gameObject);
                }

                loadedMessage.Queue = this;

                // A Hide that arrived during loading is applied now instead of showing, so the
                // instance stays loaded but hidden.
                if (hiddenCount > 0)
                {
                    hiddenCount--;
                    ((IQueueableMessage)this).Hide();
                }
                else
                {
                    loadedMessage.Show();
                }
            }, false);
        }
        else
        {
            // After a Hide, the same instance is kept and shown again without reloading.
            loadedMessage.Show();
        }
    }

    void IQueueableMessage.Hide()
    {
        if (loadedMessage != null)
        {
            loadedMessage.Hide();
        }
        else
        {
            hiddenCount++;
        }
    }

    string IQueueableMessage.ID
    {
        get { return DialogID; }
    }

    IQueueableMessageDisplayer IQueueableMessage.Queue { get; set; }

    void IQueueableMessageDisplayer.MessageDismissed(IQueueableMessage closedMessage, DialogResult result, Dictionary<string, object> userInfo)
    {
        // Only the current inner message is forwarded. Clearing it makes the next Show load a new
        // instance.
        if (closedMessage == loadedMessage)
        {
            loadedMessage = null;
            ((IQueueableMessage)this).Queue.MessageDismissed(this, result, userInfo);
        }
    }
}
