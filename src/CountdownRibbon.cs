/*
 * Keeps a ribbon in step with a target time that subclasses supply. Awake keeps the editor text of
 * Countdown as a format string. Update rewrites that text each frame while it is visible, and
 * calls Refresh once the formatter returns "ready". Refresh makes the ribbon interactive and swaps
 * the countdown for the ready-state objects once the target time is past.
 */
#region

using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;

#endregion

public abstract class CountdownRibbon : Ribbon
{
    private const string NoTimeResult = "ready";
    private string CountdownFormat;

    public Text Countdown;
    public GameObject[] NoCountdownObjects;

    protected abstract System.DateTime CountdownTarget { get; }

    private void Awake()
    {
        // The text set in the editor is used as the format, and the remaining time goes into its
        // {0} slot.
        CountdownFormat = Countdown.text;
    }

    protected void Update()
    {
        if (!Countdown.gameObject.activeInHierarchy)
            return;

        var countdown = StringFormatting.FormatCountdown((long)(CountdownTarget.ToSecondsSince1970()), false, NoTimeResult);
        if (countdown == NoTimeResult)
        {
            Refresh();
        }
        else
        {
            Countdown.text = string.Format(CountdownFormat, countdown);
        }
    }

    protected virtual void Refresh()
    {
        if (!base.ShouldBeEnabled())
        {
            return;
        }

        // The check is strictly greater, so at exactly the target time the countdown still shows,
        // which matches ShouldBeEnabled.
        bool timeUp = GameTime.Now > CountdownTarget;
        InteractionEnabled = timeUp;
        Countdown.gameObject.SetActive(!timeUp);
        SetNoCountdownObjectsActive(timeUp);
    }

    private void OnEnable()
    {
        Refresh();
    }

    protected void SetNoCountdownObjectsActive(bool active)
    {
        foreach (var o in NoCountdownObjects)
        {
            o.SetActive(active);
        }
    }

    public override bool ShouldBeEnabled()
    {
        if (GameTime.Now <= CountdownTarget)
            return false;
        return base.ShouldBeEnabled();
    }
}
