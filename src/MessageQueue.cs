using UnityEngine;
using System.Collections.Generic;
using System;
using Rebar;
using Rebar.Util;

/// <summary>
/// Represents a queue of messages pending display
/// </summary>
public class MessageQueue : IQueueableMessageDisplayer
{
	/// <summary>
	/// Represents a result of the display of a message
	/// </summary>
    public struct MessageResult
    {
		/// <summary>
		/// The message for which this result is returned.
		/// </summary>
		public readonly IQueueableMessage Message;
		/// <summary>
		/// How the message was dismissed - such as clicking Yes, No, or an individual option, or by just clicking to close the dialog
		/// </summary>
        public readonly DialogResult Result;
		/// <summary>
		/// A arbitrary set of information to be associated with the dialog result.
		/// This can be null.
		/// </summary>
        public readonly Dictionary<string, object> UserInfo;

		public MessageResult(IQueueableMessage message, DialogResult result, Dictionary<string, object> userInfo)
        {
            Message = message;
            Result = result;
            UserInfo = userInfo;
        }
    }

	/// <summary>
	/// Class representing a message and all the associated information.
	/// </summary>
    private class QueuedMessage
    {
		/// <summary>
		/// The actual message.
		/// </summary>
        public readonly IQueueableMessage Message;
		/// <summary>
		/// true if the callback associated with this message has already been called or if there is no callback
		/// </summary>
        public bool CallbackDelivered;
		/// <summary>
		/// The callback to be called when this message is dismissed
		/// </summary>
        public readonly MessageCallback Callback;

        public QueuedMessage(IQueueableMessage message, MessageCallback callback)
        {
            Message = message;
            Callback = callback;
        }
    }

	public const int GameMessagePriority = 0;
	public const int SystemMessagePriority = 100;

	public const string HasQueuedMessagesChangedNotification = "MessageQueueHasMessagesChanged";
	public const string StartedNotification = "MessageQueueStarted";
	public const string WillDisplayMessageNotification = "MessageQueueWillDisplayMessage";
	public const string DidDisplayMessageNotification = "MessageQueueDidDisplayMessage";
	public const string DidDismissMessageNotification = "MessageQueueDidDismissMessage";
	public const string SuspendedNotification = "MessageQueueSuspended";

	public const string MessageKey = "message";

    private bool clearingQueue = false;

    /// <summary>
    /// Represents a dialog callback.
    /// </summary>
	public delegate void MessageCallback(MessageResult result);

    private List<QueuedMessage> messages = new List<QueuedMessage>();

	/// <summary>
	/// A queue for messages relating to gameplay.
	/// </summary>
    public static MessageQueue GameMessages;
	/// <summary>
	/// A queue for persistent system messages.
	/// </summary>
    public static MessageQueue SystemMessages;

    /// <summary>
    /// Static, so only one message is shown at a time across all queues.
    /// </summary>
    private static QueuedMessage currentMessage;
    private static GameObject dialogRoot;

    private bool queued;
    private bool disabled;

	public MessageQueue(int queuePriority)
	{
        Priority = queuePriority;
        // Only queues at or below game priority (0) are cleared on game reload by default.
        ClearOnGameReload = queuePriority <= GameMessagePriority;
	}

    /// <summary>
    /// All queues must be registered before these observers can fire. When save data reloads or the
    /// save-conflict scene opens, every queue with ClearOnGameReload set is cleared.
    /// </summary>
    static MessageQueue()
    {
        GameMessages = new MessageQueue(GameMessagePriority);
        SystemMessages = new MessageQueue(SystemMessagePriority);

        activeMessageQueues = new List<MessageQueue>();

		NotificationCenter.DefaultCenter.AddObserver(ClearGameMessages, "SaveManagerDataWillReload");
        NotificationCenter.DefaultCenter.AddObserver(ClearGameMessages, "SaveManagerConflictSceneWillDisplay");
    }

	/// <summary>
	/// Gets or sets the dialog root.  The root object that will be used as the parent of all the dialogs.
	/// </summary>
	/// <value>The dialog root.</value>
	public static GameObject DialogRoot
    {
        get { return dialogRoot; }
        set
        {
            // The current message is hidden under the old root and shown again under the new one.
            // A null root suspends display without removing anything.
            if(dialogRoot != value)
            {
                GameObject oldRoot = dialogRoot;
                if(currentMessage != null && dialogRoot != null)
                {
                    currentMessage.Message.Hide();
                }

                dialogRoot = value;
                if(dialogRoot != null && currentMessage != null)
                {
                    QueuedMessage old = currentMessage;
                    currentMessage.Message.Show();
                    // Show can dismiss the message synchronously, and the nested update has then
                    // already announced the replacement. Notifying again here would report the
                    // wrong message.
                    if(old != currentMessage)
                    {
                        return;
                    }

					((MessageQueue)currentMessage.Message.Queue).Notify(DidDisplayMessageNotification, new Dictionary<string, object>() {{ MessageKey, currentMessage.Message }});
                }

                // Suspended fires when the root is cleared. Started fires only when moving from no
                // root to a root, not when swapping one root for another.
                if(currentMessage != null && value == null)
                {
					((MessageQueue)currentMessage.Message.Queue).Notify(SuspendedNotification);
				}
                else if(currentMessage != null && value != null && oldRoot == null)
                {
					((MessageQueue)currentMessage.Message.Queue).Notify(StartedNotification);
				}
            }
        }
    }

    /// <summary>
    /// Gets the queue associated with the currently displayed message
    /// </summary>
    public static MessageQueue ActiveQueue
    {
        get
        {
            if (currentMessage != null)
            {
                return (MessageQueue)currentMessage.Message.Queue;
            }
            else
            {
                return null;
            }
        }
    }

	/// <summary>
	/// Gets the priority of the queue.
	/// Higher priority queues will have their messages displayed first.
	/// Until all messages in a higher priority queue are displayed, messages in lower priority queues will be blocked from display.
	/// New higher priority messages will immediately bump any visable messages from lower priority messages.
	/// </summary>
	/// <value>The priority.</value>
	public int Priority { get; private set; }

	/// <summary>
	/// Gets a value indicating whether this instance has queued messages.
	/// </summary>
	/// <value><c>true</c> if this instance has queued messages; otherwise, <c>false</c>.</value>
	public bool HasQueuedMessages
    {
        get { return messages.Count > 0; }
    }

	/// <summary>
	/// Gets a value indicating whether this instance is currently showing a message for this queue.
	/// </summary>
	/// <value><c>true</c> if this instance is showing message; otherwise, <c>false</c>.</value>
	public bool ShowingMessage
	{
		// Requires a dialog root, so a current but suspended message does not count as showing.
		get { return currentMessage != null && dialogRoot != null && currentMessage.Message.Queue == this; }
	}

	/// <summary>
	/// Gets or sets a value indicating whetherGameSceneController should clear this queue when the game itself reloads.
    /// This defaults to <c>true</c> only if the <see cref="MessageQueue"/> is created using a <see cref="Priority"/> of <see cref="GameMessagePriority"/> or less.
	/// </summary>
	/// <value><c>true</c> if this instance should be cleared on game reload; otherwise, <c>false</c>.</value>
	public bool ClearOnGameReload
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets a value indicating whether this MessageQueue is disabled.
    /// </summary>
    public bool Disabled
    {
        get { return disabled; }
        set
        {
            if (disabled != value)
            {
                disabled = value;
                UpdateDisplayedMessage();
            }
        }
    }

	/// <summary>
	/// Queues another message to the end of the queue.
	/// </summary>
	/// <param name="message">The message to be queued</param>
	/// <param name="callback">An optional callback that will be called when the message completes</param>
	public void QueueMessage(IQueueableMessage message, MessageCallback callback = null)
	{
        // Calls from other threads are re-posted to the main thread, so the message is not yet
        // queued when this returns.
        if (!ThreadingUtil.Instance.IsMainThread)
        {
            ThreadingUtil.Instance.RunOnUnityMainThread(() => QueueMessage(message, callback), 0f);
            return;
        }

        InsertMessage(messages.Count, message, callback);
	}

	/// <summary>
	/// Inserts a message at the specified index.
	/// </summary>
	/// <param name="index">The index at which to insert the message. 0 to display first, Count to display last</param>
	/// <param name="message">The message</param>
	/// <param name="callback">An optional callback to be called when the message completes</param>
    public void InsertMessage(int index, IQueueableMessage message, MessageCallback callback = null)
    {
        if (!ThreadingUtil.Instance.IsMainThread)
        {
            ThreadingUtil.Instance.RunOnUnityMainThread(() => InsertMessage(index, message, callback), 0f);
            return;
        }

        // The insert still happens, but Clear discards it afterwards and its callback never runs.
        if (clearingQueue)
        {
            Debug.LogError("Message added while clearing queue. This message will never receive a callback.");
        }

        message.Queue = this;
        messages.Insert(index, new QueuedMessage(message, callback));
        // The queued flag keeps this queue from entering activeMessageQueues twice. GetNextMessage
        // resets it once the queue is empty.
        if (!queued)
        {
			queued = true;
            Notify(HasQueuedMessagesChangedNotification);
            QueueMessageQueue(this);
        }

        UpdateDisplayedMessage();
    }

	/// <summary>
	/// Removes the specified message from the queue, hiding it if it's active.
	/// </summary>
	/// <param name="message">The message.</param>
	/// <param name="result">The result.  Will be sent with the callback.</param>
	public void Remove(IQueueableMessage message, DialogResult result = DialogResult.Dismissed, Dictionary<string, object> userInfo = null)
	{
        if (!ThreadingUtil.Instance.IsMainThread)
        {
            ThreadingUtil.Instance.RunOnUnityMainThread(() => Remove(message, result, userInfo), 0f);
            return;
        }

        // Matches by ID, not reference, so the first message sharing the ID is removed. An unknown
        // ID does nothing and fires no callback.
        int index = messages.FindIndex(qMessage => qMessage.Message.ID == message.ID);

        if (index == -1)
        {
            return;
        }

        QueuedMessage qMessage2 = messages[index];
        // The message is removed before the callback runs, so the callback sees the queue without
        // it and may queue a follow-up.
        messages.RemoveAt(index);

		// CallbackDelivered ensures each callback fires at most once.
		if(!qMessage2.CallbackDelivered)
		{
			qMessage2.CallbackDelivered = true;

			if(qMessage2.Callback != null)
			{
				qMessage2.Callback(new MessageResult(qMessage2.Message, result, userInfo));
			}
		}

        UpdateDisplayedMessage();
	}

	/// <summary>
	/// Clears the queue of all messages.
	/// </summary>
	public void Clear()
	{
		if(messages.Count > 0)
		{
			// Callbacks are collected first and run after the list is emptied, so each one sees an
			// empty queue and receives Destroyed with no user info.
			List<QueuedMessage> callbackMessages = new List<QueuedMessage>();
			foreach(QueuedMessage message in messages)
			{
				if(!message.CallbackDelivered && message.Callback != null)
				{
					callbackMessages.Add(message);
				}
			}
			
            clearingQueue = true;
			
			messages.Clear();
			
			foreach(QueuedMessage message in callbackMessages)
			{
                message.CallbackDelivered = true;
				message.Callback(new MessageResult(message.Message, DialogResult.Destroyed, null));
			}

            // Anything queued by those callbacks is dropped.
            if (messages.Count != 0)
            {
                Debug.LogError("Messages added while clearing the queue. These messages will not receive callbacks.");
                messages.Clear();
            }

            clearingQueue = false;
            UpdateDisplayedMessage();
		}
	}

    private void Notify(string notificationName, Dictionary<string, object> userInfo = null)
    {
        NotificationCenter.DefaultCenter.PostNotification(notificationName, this, userInfo);
    }

    private static void ClearGameMessages(Notification note)
    {
        foreach (MessageQueue queue in new List<MessageQueue>(activeMessageQueues))
        {
            if (queue.ClearOnGameReload)
            {
                queue.Clear();
            }
        }
        UpdateDisplayedMessage();
    }

    private static void QueueMessageQueue(MessageQueue messageQueue)
    {
        // Inserts before the first queue with strictly lower priority, so equal priorities keep
        // arrival order. Example: active priorities [100, 0] plus a new 50 gives [100, 50, 0].
        int count = activeMessageQueues.Count;
        int index = count;
        int queuePriority = messageQueue.Priority;
        for (int i = 0; i < count; i++)
        {
            if (activeMessageQueues[i].Priority < queuePriority)
            {
                index = i;
                break;
            }
        }

        activeMessageQueues.Insert(index, messageQueue);

        UpdateDisplayedMessage();
    }

    /// <summary>
    /// Handles a given <see cref="IQueueableMessage"/> being dismissed 
    /// </summary>
    /// <param name="closedMessage">Closed message.</param>
    /// <param name="result">Result.</param>
    public void MessageDismissed(IQueueableMessage closedMessage, DialogResult result, Dictionary<string, object> userInfo = null)
    {
        Remove(closedMessage, result, userInfo);
    }

    private static List<MessageQueue> activeMessageQueues;
    private static bool updating;
    private static bool needsAnotherUpdate;
    /// <summary>
    /// Guards against re-entry. Hide, Show, notifications and callbacks can call back in; nested
    /// calls only set needsAnotherUpdate, and the outer loop runs again until nothing changes.
    /// </summary>
    private static void UpdateDisplayedMessage()
    {
        needsAnotherUpdate = true;
        if (updating)
        {
            return;
        }

        updating = true;

        while (needsAnotherUpdate)
        {
            needsAnotherUpdate = false;

            MessageQueue oldQueue = currentMessage == null ? null : (MessageQueue)currentMessage.Message.Queue;

            QueuedMessage newCurrent = GetNextMessage();
            MessageQueue newQueue = newCurrent == null ? null : (MessageQueue)newCurrent.Message.Queue;

            if (newCurrent != currentMessage)
            {
                if (currentMessage != null)
                {
                    currentMessage.Message.Hide();
					oldQueue.Notify(DidDismissMessageNotification, new Dictionary<string, object>() {{ MessageKey, currentMessage.Message }});
                }

                // WillDisplay observers may add or remove messages, so the next message is looked
                // up again until it is stable. Each candidate gets its own WillDisplay
                // notification.
                QueuedMessage lastWillShowMessage = newCurrent;
                do
                {
                    newCurrent = lastWillShowMessage;
                    newQueue = newCurrent == null ? null : (MessageQueue)newCurrent.Message.Queue;

                    if(newQueue != null)
                    {
						newQueue.Notify(WillDisplayMessageNotification, new Dictionary<string, object>() {{ MessageKey, newCurrent.Message }});
					}

                    lastWillShowMessage = GetNextMessage();
                } while (lastWillShowMessage != newCurrent);

                currentMessage = newCurrent;

                // Suspended and Started are posted only when the owning queue changes while a root
                // exists.
                if (oldQueue != newQueue && dialogRoot != null)
                {
                    if (oldQueue != null)
                    {
						oldQueue.Notify(SuspendedNotification);
					}
                    if (newQueue != null)
                    {
						newQueue.Notify(StartedNotification);
					}
                }

                // Without a root the message becomes current but is not shown until DialogRoot is
                // set.
                if (currentMessage != null && dialogRoot != null)
                {
                    currentMessage.Message.Show();
					MessageQueue queue = (MessageQueue)currentMessage.Message.Queue;
					queue.Notify(DidDisplayMessageNotification, new Dictionary<string, object> { { MessageKey, currentMessage.Message } });
                }
            }
        }

        updating = false;
    }

    /// <summary>
    /// Empty queues are dropped from the active list here. Disabled queues are skipped but keep
    /// their place. Returns the head of the first enabled, non-empty queue, or null.
    /// </summary>
    private static QueuedMessage GetNextMessage()
    {
        int i = 0;
        while (activeMessageQueues.Count > i)
        {
            if (activeMessageQueues[i].messages.Count == 0)
            {
                MessageQueue deactivatedQueue = activeMessageQueues[i];
                activeMessageQueues.RemoveAt(i);
                deactivatedQueue.queued = false;
                // Deferred, and re-checked so a queue refilled in the meantime does not report
                // itself empty.
                ThreadingUtil.Instance.RunLater(() =>
                {
                    if (deactivatedQueue.messages.Count == 0)
                    {
                        deactivatedQueue.Notify(HasQueuedMessagesChangedNotification);
                    }
                }, 0f);
            }
            else if (activeMessageQueues[i].Disabled)
            {
                i++;
            }
            else
            {
                break;
            }
        }

        if (activeMessageQueues.Count > i)
        {
            return activeMessageQueues[i].messages[0];
        }

        return null;
    }
}
