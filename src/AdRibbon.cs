/*
 * Runs a ribbon that lets the player watch a rewarded video for premium currency once the saved
 * next-ad time has passed. A click swaps the countdown for an alternate message and asks the ad
 * loader for a video. The callback clears that message for every result. Only a completed video
 * schedules the next ad time, pays out, counts the ad and posts AdFinishedNotification. Refresh
 * chooses between the alternate message and the base class's countdown display.
 */
#region

using System.Collections.Generic;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class AdRibbon : CountdownRibbon
{
    public const string AdFinishedNotification = "AdRibbonAdFinishedNotification";

    private const string AdPointName = "ad_ribbon";

    public Text AlternateMessage;

    private bool alternateMessageShowing;

    /// <summary>
    /// When the catalog has no "AdRibbon.Payout" value, one of these amounts is picked at random.
    /// </summary>
    private static readonly List<int> DefaultPayouts = new List<int> { 40, 45, 50, 55, 60 };
    /// <summary>
    /// These fallback delays are in seconds, from 2 to 7 minutes; for example, 3*60 puts the next
    /// ad 180 seconds away.
    /// </summary>
    private static readonly List<int> DefaultTimeouts = new List<int> { 2*60, 3*60, 4*60, 5*60, 6*60, 7*60 };

    protected override System.DateTime CountdownTarget
    {
        get { return Controller.SaveGame.GameData.ScheduleData.NextAdTime; }
    }

    public void ClickButton()
    {
        // A click while the message is showing only dismisses it and redraws the countdown state.
        if (alternateMessageShowing)
        {
            alternateMessageShowing = false;
            Refresh();
        }
        else
        {
            // Interaction stays off until the ad callback turns it back on.
            InteractionEnabled = false;
            alternateMessageShowing = true;
            AlternateMessage.text = "Loading...";

            Refresh();

            if (Rebar.Sauron.AdManager.Instance == null)
                return;

            IncentivizedAdLoader.LoadAndShowIncentivizedInterstitial(AdPointName, result =>
            {
                alternateMessageShowing = false;

                switch (result)
                {
                    case Rebar.Sauron.IncentivizedAdResult.ContentUnavailable:
                        MessageQueue.GameMessages.QueueAlert("Unable to load a video at this time.");
                        break;
                    case Rebar.Sauron.IncentivizedAdResult.Canceled:
                    case Rebar.Sauron.IncentivizedAdResult.NotCompleted:
                        break;
                    case Rebar.Sauron.IncentivizedAdResult.Completed:
                        var saveGame = Controller.SaveGame;
                        var context = new EvaluatorVariables();
                        saveGame.AddToContext(context);

                        // The next ad time is the current game time plus the catalog or default
                        // delay. Once that time passes, the base class marks the ribbon ready
                        // again.
                        saveGame.GameData.ScheduleData.NextAdTime =
                            GameTime.Now.AddSeconds(
                                Catalog.Instance.GetValue("AdRibbon.Timeout", context,
                                                          DefaultTimeouts.RandomElement()));

                        alternateMessageShowing = false;
                        // CountdownRibbon.Update skips all work while the countdown is inactive,
                        // so it has to be reactivated before it can tick again.
                        Countdown.gameObject.SetActive(true); //force a refresh

                        var amount = Catalog.Instance.GetIntValue("AdRibbon.Payout", context, DefaultPayouts.RandomElement());
                        saveGame.GameData.Stats.AdCount++;
                        // The counter is raised before the check, so the 10th, 20th and later
                        // multiples are doubled; for example, a payout of 50 on the 10th ad
                        // becomes 100.
                        if ((saveGame.GameData.Stats.AdCount%10) == 0)
                        {
                            amount *= 2;
                        }
                        saveGame.Currency.GetCurrency(CurrencyType.Premium).AwardInGame(amount, AdPointName);
                        UIController.AwardedCurrencyDuringUI(amount, AlternateMessage.transform.position);

                        NotificationCenter.DefaultCenter.PostNotification(AdFinishedNotification, this);
                        break;
                }

                // This runs for every result, including unavailable and canceled videos.
                InteractionEnabled = true;
                Refresh();
            });
        }
    }

    protected override void Refresh()
    {
        // While the message shows, both the countdown and the ready-state objects are hidden.
        if (alternateMessageShowing)
        {
            AlternateMessage.gameObject.SetActive(true);
            SetNoCountdownObjectsActive(false);
            Countdown.gameObject.SetActive(false);
        }
        else
        {
            AlternateMessage.gameObject.SetActive(false);
            base.Refresh();
        }
    }
}
