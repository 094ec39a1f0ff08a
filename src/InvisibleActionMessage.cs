using UnityEngine;
using Rebar.Util;

// Little hack to avoid the "rule": queue is empty = no actions
// so I can put a bunch of messages to do and clear the queue.
public class InvisibleActionMessage : IQueueableMessage
{
    static int AutoIncrement = 1;
    int idx;

    public InvisibleActionMessage(float delay = 0)
    {
        // A unique ID per instance lets the queue treat each one as a distinct message.
        idx = AutoIncrement++;

        dismissDelay = delay;
    }

    float dismissDelay;

    public void Show ()
    {
        // A zero or negative delay dismisses during Show itself; otherwise dismissal runs later on
        // the main thread.
        if(dismissDelay <= 0f)
        {
            DoDismiss();
        }
        else
        {
            ThreadingUtil.Instance.RunOnUnityMainThread(DoDismiss, dismissDelay);
        }
    }

    void DoDismiss()
    {
        Queue.MessageDismissed(this, DialogResult.Dismissed, null);
    }

    public void Hide ()
    {
    }

    public string ID {
        get {
            return "invisibleMessage" + idx;
        }
    }

    public IQueueableMessageDisplayer Queue {
        get;
        set;
    }
}
