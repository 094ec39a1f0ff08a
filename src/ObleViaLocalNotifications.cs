/*
 * Schedules the game's local reminder notifications from the current save whenever the app pauses
 * or shuts down. It clears received and scheduled notifications at start-up and on resume.
 * ScheduleLocalNotifications reads the save and queues several groups: free-gift reminders,
 * come-back messages after fixed hours or days, a yearly Christmas Eve message, premium-currency
 * messages, first-game prompts and Money Tree reminders. Each group pairs a message array with a
 * delay array and uses only as many entries as the shorter one holds. ScheduleNotification tags
 * each notification with its type and can compress delays for testing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;

// Class the schedules and clears local notifications.
public class ObleViaLocalNotifications : MonoBehaviour
{
    // Localification key used to identify notifications.
    private const string LocalNotificationTypeKey = "type";
    // Default title for local push notifications
    private const string DefaultTitle = "ObleVia Extreme Snowmobile Racing";
    
    #region categories
    /// <summary>
    /// Stored as an int under the type key in each notification's UserInfo.
    /// </summary>
    private enum LocalNotificationType
    {
        ClaimFreeGiftReminder = 1,
        ComeBackReminder = 2,
        ClaimMoneyTree = 3,
    }
    #endregion

    /// <summary>
    /// Clears anything left from an earlier session before hooking up. Reminders are scheduled when
    /// the app pauses or shuts down, and all are cleared again on resume.
    /// </summary>
    // Unity calls Awake when the first scene loads; that is when the start-up steps run.
    void Awake() { DoInitialization(); }

    /// <summary>
    /// Clearing runs before the handlers are hooked up, so notifications left from a previous
    /// session are gone before new ones can be queued.
    /// </summary>
    private void DoInitialization()
    {
        CancelLocalNotifications();

        Aragog.Instance.OnPause += ScheduleLocalNotifications;
        Aragog.Instance.OnShutdown += ScheduleLocalNotifications;

        Aragog.Instance.OnResume += CancelLocalNotifications;
    }

    /// The time during the day when we want to send messages.
    private static TimeSpan NotificationTime { get { return new TimeSpan(19, 58, 0); } }

    // it seems only the scheduled notification needs to be canceled in our code, but keeping
    // the received notification one here doesn't hurt
    private static void CancelLocalNotifications()
    {
        LocalNotification[] notes = LocalNotificationManager.ReceivedLocalNotifications;
        if (notes != null)
        {
            foreach (LocalNotification note in notes)
            {
                if (note.UserInfo != null && note.UserInfo.Contains(LocalNotificationTypeKey))
                {
                    int typeVal = Convert.ToInt32(note.UserInfo[LocalNotificationTypeKey]);
                }
            }
        }        
        // Both the received list and all pending scheduled notifications are cleared, whatever
        // their type.
        LocalNotificationManager.ClearLocalNotifications();
        LocalNotificationManager.CancelAllLocalNotifications();
    }

    #region valueFinders
    /// <summary>
    /// Looks at levels the save owns none of, that have a store item, can be bought now and are
    /// priced in virtual currency. It returns the lowest positive price among them, or int.MaxValue
    /// when there is none, so a currency check against it only passes at a balance of int.MaxValue.
    /// </summary>
    private static int CheapestLevel(SaveGame saveGame)
    {
        IEnumerable<Level> missingLevels = Catalog.Instance.Inventory.GetItems<Level>().Where(e => !saveGame.Inventory.OwnAny(e.ID));
        IEnumerable<StoreItem> missingStoreItems = missingLevels.Select(e => e.GetStoreItem()).Where(e => e != null);
        IEnumerable<StoreItem> cashPurchaseLevels = missingStoreItems.Where(e => e.CanPurchase(saveGame) && e.VirtualCurrency != null);

        StoreItem cheapestLevel = cashPurchaseLevels.OrderBy(e => e.Price).FirstOrDefault();

        if (cheapestLevel != null && cheapestLevel.Price > 0)
        {
            return cheapestLevel.Price;
        }
        return int.MaxValue;
    }
    #endregion

    #region integration

    private static void ScheduleLocalNotifications()
    {
        // Without a save manager or a current save nothing is scheduled, and anything cleared
        // earlier stays cleared.
        if (ObleViaSaveManager.Instance == null)
        {
            return;
        }
        
        SaveGame game = ObleViaSaveManager.Instance.CurrentSaveGame;
        if (game == null)
        {
            return;
        }
        
        // Gift reminders only appear once the player has claimed at least one free gift.
        if (game.GameData.ScheduleData.FreeGiftsClaimed > 0)
        {
            string title = "Free Gift!";
            string action = "Claim Now";
            DateTime nextGift = game.Gifts.NextGiftTime;
            // The gap to the next gift is measured on the game clock and then added to the device
            // clock. A gift 5 hours ahead in game time therefore gets a reminder 5 hours from now
            // on the device.
            TimeSpan delay = nextGift - GameTime.Now;
            DateTime nextGiftNotification = DateTime.Now + delay;
            if (!game.Gifts.GiftAvailable)
            {
                LocalNotification note1 = new LocalNotification();
                note1.Title = title;
                note1.Body = FreeGiftMessages.RandomElement();
                note1.Action = action;
                note1.FireDate = nextGiftNotification;
                ScheduleNotification(note1, LocalNotificationType.ClaimFreeGiftReminder);
            }
            else
            {
                // With a gift already waiting, no first reminder is sent, and the 24 and 48 hour
                // reminders count from now.
                nextGiftNotification = DateTime.Now;
            }
            
            // Example: a gift due in 5 hours gives reminders at +5 h, +29 h and +53 h.
            nextGiftNotification = nextGiftNotification.AddDays(1);

            LocalNotification note2 = new LocalNotification();
            note2.Title = title;
            note2.Body = FreeGiftReminder24Messages.RandomElement();
            note2.Action = action;
            note2.FireDate = nextGiftNotification;
            ScheduleNotification(note2, LocalNotificationType.ClaimFreeGiftReminder);

            nextGiftNotification = nextGiftNotification.AddDays(1);

            LocalNotification note3 = new LocalNotification();
            note3.Title = title;
            note3.Body = FreeGiftReminder48Message;
            note3.Action = action;
            note3.FireDate = nextGiftNotification;
            ScheduleNotification(note3, LocalNotificationType.ClaimFreeGiftReminder);
        }

        // Names for {0} placeholders: owned gear other than StandardGear whose name has no space.
        IEnumerable<Gear> unlockableGear = Catalog.Instance.Inventory.GetItems<Gear>().Where(e => e.ID != "StandardGear" && !e.Name.Contains(" ") && game.Inventory.OwnAny(e.ID));
        string[] gearNames = unlockableGear.Select(e => e.Name).ToArray();
        // An empty list becomes null so the generic loop below can skip placeholder messages.
        if (gearNames.Length == 0)
        {
            gearNames = null;
        }

        // Two short-term messages, at 36 and 60 hours from now.
        int minMessageIndex = Math.Min(ShortTermGenericReminderMessages.Length, ShortTermGenericReminderDelayHours.Length);
        for (int messageIndex = 0; messageIndex < minMessageIndex; messageIndex++)
        {
            string message = ShortTermGenericReminderMessages[messageIndex];
            ScheduleComeBack(message, DefaultTitle, ShortTermGenericReminderDelayHours[messageIndex], 0);
        }

        minMessageIndex = Math.Min(GenericReminderMessages.Length, GenericReminderDelayDays.Length);
        for (int messageIndex = 0; messageIndex < minMessageIndex; messageIndex++)
        {
            string message = GenericReminderMessages[messageIndex];
            string title;
            // string.Format fills every {0} with the same gear name, so a message that names the
            // gear twice uses one item in both places. These messages also get their own title.
            if (message.Contains("{0}"))
            {
                if (gearNames == null)
                {
                    continue;
                }

                message = string.Format(message, gearNames.RandomElement());
                title = "ObleVia Misses You";
            }
            else
            {
                title = DefaultTitle;
            }
            // Hours are zero here, so the days branch of ScheduleComeBack applies and sets the
            // time of day.
            ScheduleComeBack(message, title, 0, GenericReminderDelayDays[messageIndex]);
        }

        // Month 12, day 24.
        ScheduleDatedMessage(ChristmasEveReminderMessage, 12, 24);

        // Three parallel arrays. Entry i needs a premium balance of at least
        // CurrencyRequiredForMessage[i](game), and the balance itself is formatted into the
        // message, e.g. 250 gives "You have 250 Cat Cash!".
        int minCurrencyIndex = Math.Min(Math.Min(CurrencyReminderMessages.Length, CurrencyReminderDelayDays.Length), CurrencyRequiredForMessage.Length);
        int currency = game.Currency.GetCurrency(CurrencyType.Premium).Balance;
        for (int currencyIndex = 0; currencyIndex < minCurrencyIndex; currencyIndex++)
        {
            if (currency >= CurrencyRequiredForMessage[currencyIndex](game))
            {
                string message = string.Format(CurrencyReminderMessages[currencyIndex], currency);
                ScheduleComeBack(message, DefaultTitle, 0, CurrencyReminderDelayDays[currencyIndex]);
            }
        }


        // First-game prompts are scheduled only for a save with no games played, at 3, 5, 7 and 21
        // days.
        if (game.GameData.Stats.GamesPlayedCount == 0)
        {
            int min = Math.Min(FirstGameMessages.Length, FirstGameDelayDays.Length);
            for (int i = 0; i < min; i++)
            {
                string message = FirstGameMessages[i];
                ScheduleComeBack(message, "Don't Forget about ObleVia!", 0, FirstGameDelayDays[i]);
            }
        }

        DateTime unlockDate = DateTime.MinValue;
        // Only the first transaction returned, and only its first trust fund entry, set the Money
        // Tree date.
        TransactionData unlockTransaction = game.Transactions.GetTransactionsWithWithdrawableCurrency(DateTime.MaxValue, CurrencyType.Premium).FirstOrDefault();
        if (unlockTransaction != null)
        {
            AwardEntryTrustFund trustFund = unlockTransaction.Contents.OfType<AwardEntryTrustFund>().FirstOrDefault();
            if (trustFund != null)
            {
                unlockDate = trustFund.NextWithdrawalDate;
                // A withdrawal date already in the past is moved to midnight at the start of
                // tomorrow.
                if (unlockDate < DateTime.Now)
                {
                    unlockDate = DateTime.Now.AddDays(+1).Date;
                }

                int min = Math.Min(MoneyTreeMessages.Length, MoneyTreeDelayDays.Length);
                for (int i = 0; i < min; i++)
                {
                    LocalNotification note = new LocalNotification();
                    note.Title = DefaultTitle;
                    note.Body = MoneyTreeMessages[i];
                    note.Action = "Claim Now";
                    // The offsets 0, 1, 2 and 7 days are added without NotificationTime, so these
                    // fire at the unlock date's own time of day.
                    note.FireDate = unlockDate.AddDays(MoneyTreeDelayDays[i]);
                    ScheduleNotification(note, LocalNotificationType.ClaimMoneyTree);
                }
            }
        }
    }

    private static void ScheduleComeBack(string message, string title, int hoursFromNow, int daysFromNow)
    {
        // A positive hoursFromNow wins and fires that many hours from this moment. Otherwise a
        // positive daysFromNow fires at NotificationTime on that later date: called at 10:00, 3
        // days gives 19:58 three days later. When both are zero or negative, nothing is scheduled.
        DateTime fireDate = DateTime.Now;
        if (hoursFromNow > 0)
        {
            fireDate = fireDate.AddHours(hoursFromNow);
        }
        else if (daysFromNow > 0)
        {
            fireDate = fireDate.Date.AddDays(daysFromNow).Add(NotificationTime);
        }
        else
        {
            return;
        }

        LocalNotification note = new LocalNotification();
        note.Title = title;
        note.Body = message;
        note.Action = "Play Now";
        note.FireDate = fireDate;
        ScheduleNotification(note, LocalNotificationType.ComeBackReminder);
    }

    private static void ScheduleDatedMessage(string message, int month, int day)
    {
        DateTime fireDate = new DateTime(DateTime.Now.Year, month, day).Add(NotificationTime);
        // Once midnight of the date has passed, the message moves to next year, so on December 24
        // itself it goes to the following year.
        if (fireDate.Date < DateTime.Now)
        {
            fireDate = fireDate.AddYears(1);
        }

        LocalNotification note = new LocalNotification();
        note.Title = DefaultTitle;
        note.Body = message;
        note.Action = "Play Now";
        note.FireDate = fireDate;
        ScheduleNotification(note, LocalNotificationType.ComeBackReminder);
    }
    
    // Register for notifications
    private static void ScheduleNotification(LocalNotification note, LocalNotificationType type)
    {
        // With the config flag set, each day of delay becomes one second and the original fire
        // date is prefixed to the body. A reminder due in 3 days fires in 3 seconds, and one due
        // in 36 hours fires in 1.5 seconds.
        if (GameplayConfigurationConstants.Instance.NotificationsImmediate)
        {
            // shift the notification to a few seconds from now.
            DateTime now = DateTime.Now;
            TimeSpan delay = note.FireDate - now;
            note.Body = "[" + note.FireDate + "]" + note.Body;
            note.FireDate = now.AddSeconds(delay.TotalDays);
        }

        // The type tag replaces any UserInfo already set on the note.
        note.UserInfo = new Dictionary<string, object>() { { LocalNotificationTypeKey, (int)type } };
        LocalNotificationManager.ScheduleLocalNotification(note);
    }
    #endregion

    /// <summary>
    /// One of these is picked at random each time reminders are scheduled.
    /// </summary>
    private static readonly string[] FreeGiftMessages = new[]
    {
        "Free Gift available!",
        "You got a Free Gift!",
        "Free gift! Free gift! Free gift!"
    };
    
    private const string FreeGiftReminder48Message = "So sad. ☹\uFE0F The Free Gift is feeling rejected.";

    private static readonly string[] FreeGiftReminder24Messages = new[]
    {
        "You don't want your free gift? ☹\uFE0F",
        "Come back and claim your Free Gift!"
    };

    /// <summary>
    /// Paired by index with ShortTermGenericReminderMessages.
    /// </summary>
    private static readonly int[] ShortTermGenericReminderDelayHours = new[]
    {
        36,
        60,
    };

    private static readonly string[] ShortTermGenericReminderMessages = new[]
    {
        "The ⛄ want you to pla-ay!",
        "Hello? Hello?",
    };

    /// <summary>
    /// Fifteen day offsets, paired by index with the fifteen GenericReminderMessages.
    /// </summary>
    private static readonly int[] GenericReminderDelayDays = new[]
    {
        +3, +4, +5, +6, +7, 
        +10, +14, +20, +28, +31, +42,
        +44, +60, +90, +180,
    };

    private static readonly string[] GenericReminderMessages = new[]
    {
        "{0} is waiting for you...",
        "Don't bid adieu just yet!",
        "{0} wants to let you know that you're welcome back any time!",
        "How much longer can you stand to delay your triumphant return?",
        "{0} is wondering if you're home....",
        "{0} is losing patience....",
        "Did you know it's best to play ObleVia two weeks after you last played ObleVia?",
        "Start another game of ObleVia Extreme Snowmobile Racing!",
        "Have you seen the volcanoes in ObleVia yet?",
        "{0} is sad. So sad. Go for a sled ride to cheer {0} up!!",
        "❄❄ BLIZZARD WARNING! ❄❄ Great for sledding!",
        "Hello... Is it ObleVia Extreme Snowmobile Racing you're looking for?",
        "The hills are alive with the sound of smashing snowmen.",
        "Go for another sled ride with good ol' {0}?!",
        "{0} is getting angry. You don't want to see {0} angry!",
    };

    private const string ChristmasEveReminderMessage = "❄ Dreaming of a White Christmas? It's snowing in ObleVia! ❄";

    private static readonly int[] CurrencyReminderDelayDays = new[]
    {
        12,
        18
    };

    /// <summary>
    /// Index-matched with CurrencyReminderDelayDays and CurrencyReminderMessages: the first message
    /// needs 100 premium currency, the second needs the price CheapestLevel returns.
    /// </summary>
    private static readonly Func<SaveGame, int>[] CurrencyRequiredForMessage = new[]
    {
        (Func<SaveGame, int>)(game => { return 100; }),
        CheapestLevel,
    };

    private static readonly string[] CurrencyReminderMessages = new[]
    {
        "You have {0} Cat Cash! Shake the Snowglobe for a new character today!",
        "You have {0} Cat Cash! Unlock a new level today!",
    };

    /// <summary>
    /// Paired by index with FirstGameMessages.
    /// </summary>
    private static readonly int[] FirstGameDelayDays = new[]
    {
        3, 5, 7, 21,
    };

    private static readonly string[] FirstGameMessages = new[]
    {
        "Play your first game!",
        "Suit up and play some ObleVia!",
        "Weather Forecast: ❄❄❄❄ Great for sledding!",
        "❄❄ BLIZZARD WARNING! ❄❄ Great for sledding!"
    };

    /// <summary>
    /// Day offsets from the unlock date, paired by index with MoneyTreeMessages.
    /// </summary>
    private static readonly int[] MoneyTreeDelayDays = new[]
    {
        0, 1, 2, 7,
    };

    private static readonly string[] MoneyTreeMessages = new[]
    {
        "Your Money Tree payment is available!",
        "Claim your Money Tree payment!",
        "You have unclaimed Cat Cash available!",
        "You paid for the Money Tree! Don't forget your Cat Cash!"
    };


}
