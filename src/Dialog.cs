/*
 * Shows a modal message dialog built from a prefab that InitializeWithDialogPrefab registers once,
 * and falls back to GUIDialog when no prefab is registered. ShowAlert creates the prefab, fills in
 * the text and buttons through Initialize, parents it and stores the callback; Unity's Start then
 * queues the entrance animation on the action runner. Yes, No, Cancel, Dismiss and Escape all go
 * through the private Dismiss(DialogResult), which uses the dismissed flag so the callback fires
 * only once, and which plays the exit animation that ends in Destroy. If the object is destroyed
 * first, OnDestroy reports DialogResult.Destroyed and skips the animation.
 */
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;
using Talteria.Sauron;
using Rebar.Sauron;

/// <summary>
/// This is display a message dialog which will be used for announcements.
/// It is simple the message, an optional yes and an optional no button.
/// </summary>
public class Dialog : MonoBehaviour
{
    /// <summary>
    /// When the GUIDialog fallback is used, the dialog argument is null.
    /// </summary>
    public delegate void DialogDismissedCallback(Dialog dialog, DialogResult result);

    public Text MessageBox;
    /// <summary>
    /// Index 0 is the yes button and index 1 is the no button, so Initialize needs at least two
    /// entries.
    /// </summary>
    public Button[] Buttons;

    public RectTransform DialogBox;
    public RectTransform DialogBackground;

    public DialogDismissedCallback Callback;

    public bool CanCloseWithEscape = true;

    public string Message
    {
        get
        {
           return MessageBox.text;
        }
        set
        {
            MessageBox.text = value;
        }
    }

    /// <summary>
    /// Seconds of empty action queued ahead of the entrance; Initialize sets it and AnimateIn reads
    /// it.
    /// </summary>
    private float DisplayDelay = 0;

    /// <summary>
    /// Static and shared by all dialogs; while it is null, ShowAlert uses GUIDialog and returns no
    /// Dialog.
    /// </summary>
    private static GameObject DialogPrefab;

    public static void InitializeWithDialogPrefab(GameObject prefab)
    {
        DialogPrefab = prefab;
    }

	/// <summary>
	/// Will instantiate a Dialog prefab and will hold off animation until the display delay has passed
	/// </summary>
	public static Dialog ShowAlert(GameObject parent, string message, string title = "Alert", string yes = "Yes", string no = "No", DialogDismissedCallback callback = null, float displayDelay = 0.0f)
	{
        if (DialogPrefab == null)
        {
            Debug.Log("Cannot show custom dialog since it has not been initialized. Using GUI dialog instead");

            // The GUI result is cast straight to DialogResult, and the callback gets a null
            // dialog.
            GUIDialog.ShowDialog(parent, message, title, yes, no, (result) =>
            {
                if (callback != null)
                {
                    callback(null, (DialogResult)result);
                }
            });

            return null;
        }

        var dialogObject = GameObject.Instantiate(DialogPrefab);
        var dialog = dialogObject.GetComponent<Dialog>();
        // Runs before Unity calls Start, so DisplayDelay is already set when AnimateIn reads it.
        dialog.Initialize(message, title, yes, no, displayDelay);
        // Passing false keeps the prefab's local layout relative to the new parent.
        dialog.transform.SetParent(parent.transform, false);

        dialog.Callback = callback;

        return dialog;
	}

	/// <summary>
	/// Sets the properties of the dialog
	/// </summary>
	public void Initialize(string message, string title, string yes, string no, float displayDelay = 0.0f)
    {
        MessageBox.text = message;

        // Only null hides a button; an empty string still shows the button, with a blank label.
        var hasYes = (yes != null);
        var hasNo = (no != null);
        
        if (hasYes)
        {
            Buttons[0].GetComponentInChildren<Text>().text = yes;
        }
        else
        {
            Buttons[0].gameObject.SetActive(false);
        }

        if (hasNo)
        {
            Buttons[1].GetComponentInChildren<Text>().text = no;
        }
        else
        {
            Buttons[1].gameObject.SetActive(false);
        }

        DisplayDelay = displayDelay;
    }

    protected virtual void Start()
    {
        AnimateIn();
    }

    protected virtual void AnimateIn()
    {
        // Sequential mode makes the delay finish before the entrance starts: displayDelay 0.5
        // gives 0.5 s of nothing, then the 0.25 s fade and scale.
        this.GetActionRunner().RunInParallel = false;

        if (DisplayDelay > 0)
        {
            this.AddAction(new RunnableAction(null, DisplayDelay));
        }

        var action = DialogBox.gameObject.Fade(0.25f, 0.0f, 1.0f)
            & new ScaleAction(DialogBox, 0.25f, Vector3.one * 0.75f, Vector3.one * 1.25f, Vector3.one)
            & DialogBackground.gameObject.Fade(0.25f, 0.0f, 1.0f);

        this.AddAction(action);

        // These apply at once: scale 0.75 and alpha 0, which Finish applies immediately. The
        // dialog therefore stays hidden during the delay instead of flashing at full size before
        // the queued actions run.
        DialogBox.localScale =  Vector2.one * 0.75f;
        DialogBox.gameObject.FadeTo(0.0f, 0.0f).Finish();
        DialogBackground.gameObject.FadeTo(0.0f, 0.0f).Finish();
    }

    public bool Dismissed { get { return dismissed; } }
    bool dismissed;
    private void Dismiss(DialogResult result)
    {
        // Keeps the callback to one call, for example when a button press is followed by
        // OnDestroy.
        if (dismissed)
        {
            Debug.Log("Ignoring attempt to dismiss dialog a second time with result " + result);
            return;
        }

        dismissed = true;

        // A destroyed object gets no exit animation because it is already going away.
        if (result != DialogResult.Destroyed)
        {
            if (Buttons != null)
            {
                foreach (var button in Buttons)
                {
                    if (button != null)
                    {
                        button.interactable = false;
                    }
                }
            }
            AnimateOutAndDestroy();
        }

        // Fires at once, before the 0.15 s exit animation ends.
        if (Callback != null)
        {
            Callback(this, result);
        }
    }

    protected virtual void AnimateOutAndDestroy()
    {
        // Unity's bool check on the object, false once the component has been destroyed.
        if (this)
        {
            this.GetActionRunner().RunInParallel = false;
            // Drops any pending delay or entrance so the exit starts immediately.
            this.GetActionRunner().RemoveAllActions();

            var action = new CompositeAction();
            if (DialogBox)
            {
                action &= DialogBox.gameObject.FadeTo(0.15f, 0.0f);
                action &= new ScaleAction(DialogBox, 0.15f, Vector3.one * 0.75f).EaseIn();
                action &= DialogBackground.gameObject.FadeTo(0.15f, 0.0f);
            }

            this.AddAction(action);

            // Queued after the fade, so with sequential running the object is destroyed only when
            // the animation is done.
            this.AddAction(new RunnableAction.DoAction(delegate
            {
                Destroy(this.gameObject);
            }));
        }
    }

    public virtual void Update()
    {
        // Escape counts on key release, and only while SauronBehaviour.EscapePressedCanContinue()
        // allows it.
        if (CanCloseWithEscape && Input.GetKeyUp(KeyCode.Escape) && SauronBehaviour.EscapePressedCanContinue())
        {
            Dismiss(DialogResult.Escape);
        }
    }

	public virtual void Yes()
    {
        Dismiss(DialogResult.Yes);
	}

    public virtual void No()
    {
        Dismiss(DialogResult.No);
    }

    public virtual void Cancel()
    {
        Dismiss(DialogResult.Cancel);
    }

    public virtual void Dismiss()
    {
        Dismiss(DialogResult.Dismissed);
    }

    void OnDestroy()
    {
        // Also runs after the Destroy queued by AnimateOutAndDestroy, but dismissed is already
        // true by then.
        if (!dismissed)
        {
            Dismiss(DialogResult.Destroyed);
        }
    }
}
