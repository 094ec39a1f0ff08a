/*
 * Connects dialogs to the message queue. DialogRoot publishes its GameObject as
 * MessageQueue.DialogRoot, the parent for queued dialogs. DialogMessage implements
 * IQueueableMessage: the queue calls Show, which opens a Dialog through ShowAlert, and Hide, which
 * dismisses that Dialog. When the dialog closes, DialogDismissed reports the result back to Queue.
 * The extension methods wrap text in a DialogMessage and queue it; QueueAlert passes a null no
 * label, so only one button shows.
 */
using Talteria.UI.MessageQueue;
using Rebar.Ui;
using Rebar.Util;
using System;
using UnityEngine;

public class DialogRoot : MonoBehaviour
{
    void Start()
    {
        MessageQueue.DialogRoot = gameObject;
    }

    void OnDestroy()
    {
        // Clears the root only if it is still this object, so a root set later by another instance
        // survives.
        if (MessageQueue.DialogRoot == gameObject)
        {
            MessageQueue.DialogRoot = null;
        }
    }
}

public class DialogMessage : IQueueableMessage
{
    private string message;
    private string title;
    private string yes;
    private string no;

    public string ID { get; private set; }
    Dialog dialog;

    public DialogMessage(string message, string title = "Alert", string yes = "YES", string no = "NO", string messageID = null)
    {
        this.message = message;
        this.title = title;
        this.yes = yes;
        this.no = no;
        // Without an explicit ID, title "Alert" and message "Saved" give the ID "AlertSaved".
        ID = messageID != null? messageID : title + message;
    }

    #region IQueueableMessage implementation

    void IQueueableMessage.Show()
    {
        // Without a registered prefab this is null. The fallback callback's dialog argument is
        // then also null, so the match in DialogDismissed still holds and the result is reported.
        this.dialog = Dialog.ShowAlert(MessageQueue.DialogRoot, Message, Title, Yes, No, DialogDismissed);
    }

    void IQueueableMessage.Hide()
    {
        if (dialog != null)
        {
            var toDismiss = dialog;
            // Cleared before dismissing, so the callback that Dismiss triggers fails the dialog ==
            // closedDialog test and Hide is not reported to the queue.
            dialog = null;
            if (!toDismiss.Dismissed)
            {
                toDismiss.Dismiss();
            }
        }
    }

    #endregion

    // The queue we are in - which we will hang on to while this message is showing
    public IQueueableMessageDisplayer Queue { get; set; }

    // Various proprties the message needs to know
    public string Message { get { return message; } set { ThrowIfQueued(); message = value; } }
    public string Title { get { return title; } set { ThrowIfQueued(); title = value; } }
    public string Yes { get { return yes; } set { ThrowIfQueued(); yes = value; } }
    public string No { get { return no; } set { ThrowIfQueued(); no = value; } }

    /// <summary>
    /// A non-null Queue marks the message as queued, after which the property setters throw.
    /// </summary>
    private void ThrowIfQueued()
    {
        if (Queue != null)
        {
            throw new InvalidOperationException("Message already queued");
        }
    }

    void DialogDismissed(Dialog closedDialog, DialogResult result)
    {
        // Ignores callbacks from a dialog this message no longer tracks.
        if (dialog == closedDialog)
        {
            Queue.MessageDismissed(this, result);
            dialog = null;
        }
    }
}

public static class DialogMessageQueueExtensions
{
    public static void QueueMessage(this MessageQueue queue, string message, string title = "Alert", MessageQueue.MessageCallback callback = null, string yes = "YES", string no = "NO", string messageID = null)
    {
        queue.QueueMessage(new DialogMessage(message, title, yes, no, messageID), callback);
    }

    public static void QueueAlert(this MessageQueue queue, string message, string title = "Alert", MessageQueue.MessageCallback callback = null, string ok = "OK", string messageID = null)
    {
        queue.QueueMessage(new DialogMessage(message, title, ok, null, messageID), callback);
    }
}
