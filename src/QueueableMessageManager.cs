using System.Collections.Generic;
using Rebar.Common;
using Rebar.Util;

/// <summary>
/// A button response from a message, mirroring the responses from the Windows MessageBox.
/// </summary>
public enum DialogResult
{
    Yes,
    No,
    Cancel,
    Escape,
    Dismissed,
    Destroyed
}

/// <summary>
/// This interface should be used for messages that can be queued and managed by the QueueableMessageManager.<br/>
/// Be sure to set the Queue property in your derived class, or you won't be able to Close() to get ready for the next message.
/// </summary>
public interface IQueueableMessage
{
    string ID { get; }
    IQueueableMessageDisplayer Queue { get; set; }

    void Show();

    void Hide();
}

/// <summary>
/// This interface is the mayor manager of the QueueableMessageManager.
/// </summary>
public interface IQueueableMessageDisplayer
{
    /// <summary>
    /// Called by a message when it closes, so the displayer can move on to the next message.
    /// userInfo may be omitted and is then null.
    /// </summary>
    void MessageDismissed(IQueueableMessage closedMessage, DialogResult result, Dictionary<string, object> userInfo = null);
}
