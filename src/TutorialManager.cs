/*
 * Runs tutorials one at a time from game events. `Step` maps each `TutorialStep` to beginning,
 * advancing or finishing a tutorial, which is identified by a prefab or message name. Beginning
 * first passes `CanStartTutorial`. It then either loads a prefab under the dialog root or queues a
 * wrapper that begins the tutorial once the message queue shows it. Advancing fires an `Animator`
 * trigger or runs an action, but only while the named tutorial is active. Finishing marks the
 * tutorial seen in the save's bit set, restores drag scrolling, removes the UI and clears the
 * shared active-tutorial state. Begin, progress and end each post a notification that carries the
 * tutorial or step under `TutorialKey`.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Rebar;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;

/// <summary>
/// Members come in numbered blocks: each block's first value is explicit and the rest count up from
/// it, so `ControlForward` is 1, `FreeGiftOpened` is 101 and `SledShopSledDisplayed` is 302.
/// </summary>
public enum TutorialStep : int
{
    // Control Tutorial
    ControlStart = 0,
    ControlForward,
    ControlReverse,
    ControlSmash,
    ControlHop,
    ControlAvoid,
    ControlSpinCCW,
    ControlSpinCW,
    ControlTrick,
    ControlTrickHold,
    ControlLand,
    ControlEnd,

    // Free Gift Tutorial
    FreeGiftAvailable = 100,
    FreeGiftOpened,
    FreeGiftClaimed,
    
    // Sled Shop Tutorial
    SledShopSledAvailable = 301,
    SledShopSledDisplayed,
    
    // Sled Shop Upgrades Tutorial
    SledShopUpgradeAvailable = 110,
    SledShopDisplayed,
    SledShopUpgradesDisplayed,
    SledShopUpgradePurchased,
    SledShopUpgradesClosed,
    SledShopClosed,

    // Next Level Tutorial
    NextLevelAvailable = 120,
    NextLevelLevelsDisplayed
}

public class TutorialManager
{
    public const string TutorialBeganNotification = "TutorialBegan";
    public const string TutorialProgressedNotification = "TutorialProgressed";
    public const string TutorialEndedNotification = "TutorialEnded";
    public const string TutorialKey = "tutorial";
    
    private SaveGame SaveGame;
    private Animator ActiveTutorialAnim;
    private IQueueableMessage ActiveTutorialMessage;
    
    public TutorialManager(SaveGame saveGame)
    {
        SaveGame = saveGame;
    }
    
    public bool HasSeenTutorial(Tutorial tutorial)
    {
        // Seen state is one bit in `ShownTutorials`, indexed by the tutorial's integer value.
        return BitSetUtil.IsBitSet(SaveGame.PreferencesData.ShownTutorials, (int)tutorial);
    }

    /// <summary>
    /// Returns true only when the stored bit actually changed, which `ShowTutorialMessage` relies
    /// on to show a tip only the first time.
    /// </summary>
    public bool SetHasSeenTutorial(Tutorial tutorial, bool seen = true)
    {
        if (HasSeenTutorial(tutorial) == seen)
        {
            return false;
        }

        BitSetUtil.SetBit(SaveGame.PreferencesData.ShownTutorials, (int)tutorial, seen);
        return true;
    }

    public void Step(TutorialStep step)
    {
        switch (step)
        {
            // Control Tutorial
            case TutorialStep.ControlStart:
                BeginTutorial(Tutorial.Controls, "tutorial_Controls");
                break;

            case TutorialStep.ControlForward:
            case TutorialStep.ControlReverse:
            case TutorialStep.ControlSmash:
            case TutorialStep.ControlHop:
            case TutorialStep.ControlAvoid:
            case TutorialStep.ControlSpinCCW:
            case TutorialStep.ControlSpinCW:
            case TutorialStep.ControlTrick:
            case TutorialStep.ControlTrickHold:
            case TutorialStep.ControlLand:
                // Every control step drives the same prefab with the same trigger; the step value
                // only reaches the progress notification and `LastStep`.
                AdvanceTutorial(step, "tutorial_Controls", "StepComplete");
                break;
              
            case TutorialStep.ControlEnd:
                FinishTutorial(Tutorial.Controls, "tutorial_Controls");
                break;

            // Free Gift Tutorial
            case TutorialStep.FreeGiftAvailable:
                BeginTutorial(Tutorial.FreeGift, "tutorial_FreeGift");
                break;

            case TutorialStep.FreeGiftOpened:
                AdvanceTutorial(step, "tutorial_FreeGift", "Step1Complete");
                break;

            case TutorialStep.FreeGiftClaimed:
                FinishTutorial(Tutorial.FreeGift, "tutorial_FreeGift");
                break;

            // Sled Shop Tutorial
            case TutorialStep.SledShopSledAvailable:
                BeginTutorial(Tutorial.SledShopSleds, "tutorial_SledShopNewSled");
                break;
            case TutorialStep.SledShopSledDisplayed:
                FinishTutorial(Tutorial.SledShopSleds, "tutorial_SledShopNewSled");
                // The tip runs after the sled tutorial is finished, so a sled prefab cleared by
                // `FinishTutorial` no longer blocks the tip in `CanStartTutorial`'s busy check.
                ShowTutorialMessage(Tutorial.SledShopSledsTip,
                    "tutorial_SledShopNewSledTip",
                    "A new <color=\"#e28632\">sled</color> unlocks with each <color=\"#e28632\">level</color>. Some <color=\"#e28632\">sleds</color> are better suited for <color=\"#e28632\">different terrains</color>.",
                    "Sleds");
                break;

            // Sled Shop Upgrades Tutorial
            case TutorialStep.SledShopUpgradeAvailable:
                // The upgrades tutorial is queued so it waits behind other game messages; it also
                // disables scrolling by default.
                BeginTutorial(Tutorial.SledShopUpgrades, "tutorial_SledShop", true);
                break;

            case TutorialStep.SledShopDisplayed:
                AdvanceTutorial(step, "tutorial_SledShop", "Step1Complete");
                break;

            case TutorialStep.SledShopUpgradesDisplayed:
                AdvanceTutorial(step, "tutorial_SledShop", "Step2Complete");
                break;

            case TutorialStep.SledShopUpgradePurchased:
                AdvanceTutorial(step, "tutorial_SledShop", "Step3Complete");
                break;

            case TutorialStep.SledShopUpgradesClosed:
                AdvanceTutorial(step, "tutorial_SledShop", "Step4Complete");
                break;

            case TutorialStep.SledShopClosed:
                FinishTutorial(Tutorial.SledShopUpgrades, "tutorial_SledShop");
                break;

            // Next Level Tutorial
            case TutorialStep.NextLevelAvailable:
                // Queued like the upgrades tutorial, but scrolling stays enabled.
                BeginTutorial(Tutorial.GoToNextLevel, "tutorial_NextLevel", inMessageQueue: true, disableScrolling: false);
                break;

            case TutorialStep.NextLevelLevelsDisplayed:
                // Uses the action overload, so this step needs no loaded `Animator`: it queues an
                // alert and ends the tutorial at once.
                AdvanceTutorial(step, "tutorial_NextLevel", () => {
                    // show a message box and end the tutorial
                    MessageQueue.GameMessages.QueueAlert("Get new <color=\"#e28632\">locations</color> and unlock new <color=\"#e28632\">sleds</color>!", "Levels");
                    FinishTutorial(Tutorial.GoToNextLevel, "tutorial_NextLevel");
                });
                break;

            default:
                Debug.LogWarning("Tutorial step " + step + " is not valid.");
                break;
        }
    }

    private void NotifyTutorialBegan(Tutorial tutorial)
    {
        NotificationCenter.DefaultCenter.PostNotification(TutorialBeganNotification, this, new Dictionary<string, object> { { TutorialKey, tutorial } });
    }

    private void NotifyTutorialEnded(Tutorial tutorial)
    {
        NotificationCenter.DefaultCenter.PostNotification(TutorialEndedNotification, this, new Dictionary<string, object> { { TutorialKey, tutorial } });
    }

    private void NotifyTutorialProgress(TutorialStep step)
    {
        // `LastStep` only records steps that actually advanced an active tutorial.
        LastStep = step;
        NotificationCenter.DefaultCenter.PostNotification(TutorialProgressedNotification, this, new Dictionary<string, object> { { TutorialKey, step } });
    }

    /// <summary>
    /// Shows a plain dialog instead of a prefab. The tip is marked seen before it is displayed, so
    /// it appears at most once even if dismissed immediately; ending it clears state directly
    /// rather than through `FinishTutorial`.
    /// </summary>
    private void ShowTutorialMessage(Tutorial tutorial, string name, string message, string title, bool inMessageQueue = false)
    {
        if (!CanStartTutorial(tutorial) || !SetHasSeenTutorial(tutorial))
        {
            return;
        }
        ActiveTutorial = (tutorial);

        if (inMessageQueue)
        {
            var alert = new DialogMessage(message, title, "OK", null, name);
            ActiveTutorialMessage = alert;
            // An invisible message goes ahead of the dialog so that the began notification fires
            // when the queue reaches this tip, not when it is queued.
            MessageQueue.GameMessages.QueueMessage(new InvisibleActionMessage(0), result => {
                NotifyTutorialBegan(tutorial);
            });
            MessageQueue.GameMessages.QueueMessage(alert,
                result => {
                    ActiveTutorialMessage = null;
                    ActiveTutorial = null;
                    NotifyTutorialEnded(tutorial);
                    });
        }
        else
        {
            NotifyTutorialBegan(tutorial);
            var alert = Dialog.ShowAlert(MessageQueue.DialogRoot,
                message,
                title,
                "OK", null,
                (ignoredA, ignoredB) =>
                    {
                        ActiveTutorialObject = null;
                        ActiveTutorial = null;
                        NotifyTutorialEnded(tutorial);
                    });
            ActiveTutorialObject = alert.gameObject;
            ActiveTutorialObject.name = name;
        }
    }

    public System.Nullable<TutorialStep> LastStep { get; private set; }

    public System.Nullable<Tutorial> ActiveTutorial { get; private set; }

    public GameObject ActiveTutorialObject { get; private set; }

    private bool IsActiveTutorial(string name)
    {
        // True when at least one of the object or message exists and every one that exists carries
        // the given name.
        return (ActiveTutorialObject != null || ActiveTutorialMessage != null)
            && (ActiveTutorialObject == null || ActiveTutorialObject.name == name)
            && (ActiveTutorialMessage == null || ActiveTutorialMessage.ID == name);
    }

    /// <summary>
    /// -1 means no threshold is saved; this also keeps a second `DisableScrolling` call from
    /// overwriting the saved original with the blocking value.
    /// </summary>
    private int OldDragThreshold = -1;
    private void DisableScrolling()
    {
        if (OldDragThreshold == -1 && EventSystem.current != null)
        {
            OldDragThreshold = EventSystem.current.pixelDragThreshold;
            // A drag threshold this large stops drags from starting, which blocks scroll views
            // while a tutorial is up.
            EventSystem.current.pixelDragThreshold = 10000;
        }
    }

    private void EnableScrolling()
    {
        if (OldDragThreshold > -1 && EventSystem.current != null)
        {
            EventSystem.current.pixelDragThreshold = OldDragThreshold;
            OldDragThreshold = -1;
        }
    }

    public bool CanStartTutorial(Tutorial tutorial)
    {
        // The control tutorial may be replayed after being seen; every other tutorial runs at most
        // once.
        if (HasSeenTutorial(tutorial) && tutorial != Tutorial.Controls)
        {
            return false;
        }

        // A live tutorial object always blocks. A pending message also blocks, unless it is this
        // same tutorial's queued wrapper. That exception lets `QueueableTutorialMessage.Show` call
        // `BeginTutorial`, which checks again while the wrapper is still `ActiveTutorialMessage`.
        if (ActiveTutorialObject != null || (ActiveTutorialMessage != null && (!(ActiveTutorialMessage is QueueableTutorialMessage) || ((QueueableTutorialMessage)ActiveTutorialMessage).Tutorial != tutorial)))
        {
            return false;
        }

        switch (tutorial)
        {
            case Tutorial.Controls:
                return true;

            case Tutorial.FreeGift:
                return SaveGame.GameData.ScheduleData.FreeGiftsClaimed == 0;

            case Tutorial.SledShopUpgrades:
                InventoryManager inventoryManager = SaveGame.Inventory;
                InventoryItemDatabase items = Catalog.Instance.Inventory;
                // The upgrades tutorial needs all of the following: no owned sled besides
                // Lynx2000Sled, no upgrade for that sled, that sled currently selected, no pending
                // sled notifications, no ready trial, all four upgrades affordable, and at least
                // one game played.
                if (items.GetItems<Sled>().Select(s => s.ID).Where((id) => { return inventoryManager[id] > 0 && id != "Lynx2000Sled"; }).Any())
                {
                    return false;
                }
                Sled lynx2000Sled = Catalog.Instance.Inventory.Get<Sled>("Lynx2000Sled");
                if (inventoryManager[lynx2000Sled.SpeedUpgradeID] > 0 || inventoryManager[lynx2000Sled.SpinUpgradeID] > 0 ||
                    inventoryManager[lynx2000Sled.TractionUpgradeID] > 0 || inventoryManager[lynx2000Sled.GasUpgradeID] > 0)
                {
                    return false;
                }
                if (SaveGame.PreferencesData.CurrentSled != "Lynx2000Sled")
                {
                    return false;
                }
                if (SaveGame.Prefs.ItemNotifications.GetStoreItemsNeedingNotification("sleds").Any())
                {
                    return false;
                }
                if (SaveGame.Trial.Ready())
                {
                    return false;
                }
                if (!items.Get(lynx2000Sled.SpeedUpgradeID).GetStoreItem().IsAffordable(SaveGame) ||
                    !items.Get(lynx2000Sled.SpinUpgradeID).GetStoreItem().IsAffordable(SaveGame) ||
                    !items.Get(lynx2000Sled.TractionUpgradeID).GetStoreItem().IsAffordable(SaveGame) ||
                    !items.Get(lynx2000Sled.GasUpgradeID).GetStoreItem().IsAffordable(SaveGame))
                {
                    return false;
                }
                if (SaveGame.Stats.Data.GamesPlayedCount == 0)
                {
                    return false;
                }
                return true;

            case Tutorial.GoToNextLevel:
                // Offered only on ThiefRiverFallsLevel, and only if some level store item can be
                // purchased whose primary item the player does not own.
                if (SaveGame.PreferencesData.CurrentLevel != "ThiefRiverFallsLevel")
                {
                    return false;
                }
                InventoryManager inventory = SaveGame.Inventory;
                if (!Catalog.Instance.Store.GetItems("levels")
                    .Any(s => s.CanPurchase(SaveGame) && !inventory.OwnAny(s.PrimaryInventoryItem)))
                {
                    return false;
                }
                if (SaveGame.Trial.Ready())
                {
                    return false;
                }
                return true;

            case Tutorial.SledShopSleds:
                if (SaveGame.Trial.Ready())
                {
                    return false;
                }
                if (HasSeenTutorial(Tutorial.SledShopSledsTip))
                {
                    return false;
                }
                if (SaveGame.Stats.CurrentLocationStats.GamesPlayed <= 0)
                {
                    return false;
                }
                // After its own checks, the sled tutorial falls through to require every tip
                // condition as well.
                goto case Tutorial.SledShopSledsTip;

            case Tutorial.SledShopSledsTip:
                if (!SaveGame.Prefs.ItemNotifications.GetStoreItemsNeedingNotification("sleds").Any())
                {
                    return false;
                }
                // If no new sleds are unlocked with the next level, don't show sleds tutorial
                // Check before the next level is unlocked, then check after the next level is unlocked. If
                // there are no new sleds unlocked this time, return false
                var allStoreSleds = Catalog.Instance.Store.GetItems("sleds");
                // A fresh save shows which sleds unlock with no levels. Awarding it only the
                // current level then isolates the sleds that level unlocks. If the level unlocks
                // exactly one sled and the player owns it, no tip is shown; one unowned sled or
                // two new sleds return true.
                var emptyGame = new SaveGame(new GameData(), new PreferencesData(), new IdentityData(), new MergedTransactionDataBase());
                var availableSledsWithNoLevels = allStoreSleds.Where(s => s.GetUnlocked(emptyGame)).ToArray();
                emptyGame.Inventory.AwardInGame(SaveGame.Prefs.Data.CurrentLevel);
                var availableSleds = allStoreSleds.Where(s => Array.IndexOf(availableSledsWithNoLevels, s) < 0 && s.GetUnlocked(emptyGame)).ToArray();
                if (availableSleds.Length == 1 && SaveGame.Inventory.OwnAny(availableSleds[0].ID)) // no new sleds, no tip
                {
                    return false;
                }

                return true;
        }

        // Tutorials without a case start whenever they are unseen and nothing else is active.
        return true;
    }

    /// <summary>
    /// Lets a prefab tutorial wait its turn in the message queue. The first `Show` begins it
    /// unqueued with the stored scrolling flag; later calls reactivate the existing object, and
    /// `Hide` deactivates it. `ID` returns the tutorial name, which is what `IsActiveTutorial` and
    /// `FinishTutorial` compare against.
    /// </summary>
    private class QueueableTutorialMessage : IQueueableMessage
    {
        TutorialManager Owner;
        public Tutorial Tutorial;
        string Name;
        bool Begun;
        bool DisableScrolling;

        public QueueableTutorialMessage(TutorialManager manager, Tutorial tutorial, string name, bool disableScrolling)
        {
            Owner = manager;
            Tutorial = tutorial;
            Name = name;
            DisableScrolling = disableScrolling;
        }

        public void Show()
        {
            if (Begun)
            {
                Owner.ActiveTutorialObject.gameObject.SetActive(true);
            }
            else
            {
                Owner.BeginTutorial(Tutorial, Name, false, DisableScrolling);
                Begun = true;
            }
        }

        public void Hide()
        {
            if (Owner.ActiveTutorialObject != null)
            {
                Owner.ActiveTutorialObject.gameObject.SetActive(false);
            }
        }

        public string ID { get { return Name; } }
        public IQueueableMessageDisplayer Queue { get; set; }
    }

    private void BeginTutorial(Tutorial tutorial, string name, bool inMessageQueue = false, bool disableScrolling = true)
    {
        if (!CanStartTutorial(tutorial))
        {
            return;
        }

        if (inMessageQueue)
        {
            // Only the wrapper is stored here; the began notification, `ActiveTutorial` and the
            // prefab all wait until the queue calls `Show`.
            ActiveTutorialMessage = new QueueableTutorialMessage(this, tutorial, name, disableScrolling);
            MessageQueue.GameMessages.QueueMessage(ActiveTutorialMessage);
        }
        else
        {
            if (disableScrolling)
            {
                DisableScrolling();
            }
            NotifyTutorialBegan(tutorial);
            ActiveTutorial = tutorial;
            // The prefab arrives through a callback. Until it does, the object and `Animator` are
            // null, so trigger steps are ignored and an unqueued tutorial does not yet count as
            // active.
            PrefabLoader.Load(name,
            (GameObject loadedObject) =>
            {
                var tutorialObject = UnityEngine.Object.Instantiate(loadedObject);
                tutorialObject.name = name;
                ActiveTutorialObject = tutorialObject;
                ActiveTutorialAnim = tutorialObject.GetComponent<Animator>();
                // Passing false keeps the prefab's local layout when it is placed under the dialog
                // root.
                tutorialObject.transform.SetParent(MessageQueue.DialogRoot.transform, false);
            });
        }
    }

    private void AdvanceTutorial(TutorialStep step, string name, string trigger)
    {
        // A step is dropped unless its tutorial is the active one and its `Animator` has loaded.
        if (IsActiveTutorial(name) && ActiveTutorialAnim != null)
        {
            ActiveTutorialAnim.SetTrigger(trigger);
            NotifyTutorialProgress(step);
        }
    }

    private void AdvanceTutorial(TutorialStep step, string name, Action advance)
    {
        if (IsActiveTutorial(name))
        {
            advance();
            NotifyTutorialProgress(step);
        }
    }

    private void FinishTutorial(Tutorial tutorial, string name)
    {
        if (IsActiveTutorial(name))
        {
            // Scrolling is restored even for tutorials that never disabled it; `EnableScrolling`
            // does nothing when no threshold is saved.
            EnableScrolling();
            SetHasSeenTutorial(tutorial);
            if (ActiveTutorialObject)
            {
                UnityEngine.Object.Destroy(ActiveTutorialObject);
                ActiveTutorialObject = null;
            }

            if (ActiveTutorialMessage != null && ActiveTutorialMessage.ID == name)
            {
                // A queued wrapper is dismissed through its own queue so the queue can move on to
                // the next message.
                ActiveTutorialMessage.Queue.MessageDismissed(ActiveTutorialMessage, DialogResult.Dismissed);
                ActiveTutorialMessage = null;
            }

            ActiveTutorialAnim = null;
            ActiveTutorial = null;
            NotifyTutorialEnded(tutorial);
        }
    }
}
