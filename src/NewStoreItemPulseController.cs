/*
 * Highlights a main-menu element while store items carrying its Tag need a notification;
 * Affordable is passed on to that query. When such items exist and the tag is "upgrades", "sleds"
 * or "levels", the matching tutorial step also advances. This runs on each enable through the base
 * class.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Rebar.Config;
using Rebar.Util;

#endregion

public class NewStoreItemPulseController : MainMenuPulseController
{
    public string Tag;
    public bool Affordable;

    protected override bool CheckShouldBeHighlighted()
    {
        var isNewLevel = GetStoreItemsNeedingNotification().Any();
        // A new item of a tutorial's tag starts that tutorial.
        TutorialStep step;
        if (isNewLevel && AvailableSteps.TryGetValue(Tag, out step))
        {
            SaveGame.Tutorials.Step(step);
        }
        // The highlight depends only on whether there are pending items, whether or not the tag
        // has a tutorial step.
        return isNewLevel;
    }

    static readonly Dictionary<string, TutorialStep> AvailableSteps = new Dictionary<string, TutorialStep>
    {
        { "upgrades", TutorialStep.SledShopUpgradeAvailable }, { "sleds", TutorialStep.SledShopSledAvailable }, { "levels", TutorialStep.NextLevelAvailable }
    };

    private IEnumerable<StoreItem> GetStoreItemsNeedingNotification()
    {
        var itemNotifications = SaveGame.Prefs.ItemNotifications;
        return itemNotifications.GetStoreItemsNeedingNotification(Tag, Affordable);
    }
}
