/*
 * Builds a design-console recovery screen for a loaded save, with the base currency controls plus
 * three buttons. Each button pushes a sub-screen that lists the catalog items of one type. Every
 * selection grid on those sub-screens writes the chosen index into LoadedGame.Inventory through
 * ResetToValue, so picking an option at once overwrites the stored count for that item ID. Sled
 * and level entries add a group of extra controls whose condition lambda calls OwnAny on the same
 * ID, which ties them to the ownership grid above them.
 */
using Rebar;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Serialization;
using Rebar.Util;
using Rebar.Util.DesignConsole;
using System.Collections.Generic;
using System.Linq;
using Rebar.Util.OdinSerializer;
using UnityEngine;
using UnityEngine.UI;

public class DesignConsoleObleViaDataRecoveryScreen : DesignConsoleDataRecoveryScreen<MainData, SaveGame, GameData, MergedTransactionDataBase, ObleViaPromoCodeRedeemer>
{
    protected override void AddRecoveryControls(List<DesignConsoleControl> controls)
    {
        AddDefaultCurrencyControls(controls);

        // Each button gets a method group, and the click parameters supply the displayer that the
        // sub-screen is pushed onto.
        controls.Add(new DesignConsoleButtonControl("Sleds", GotoSleds));
        controls.Add(new DesignConsoleButtonControl("Gear", GotoGear));
        controls.Add(new DesignConsoleButtonControl("Levels", GotoLevels));
    }

    protected override string GetRecoveryURLScheme()
    {
        return "oblevia://recovery?";
    }

    protected override SaveGame CreateSaveGame(MainData mainData)
    {
        return new SaveGame(mainData);
    }

    protected override void GotoBrowseAllDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters, SaveGame saveGame)
    {
        parameters.Displayer.PushScreen(new DesignConsoleBrowseUserDataScreen(saveGame));
    }

    private void GotoSleds(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        var screen = new DesignConsoleScreen("Sleds");

        // Sorting by Name gives an alphabetical list, and the cast to Sled below relies on
        // GetItems(typeof(Sled)) returning only sleds.
        var allSleds = Catalog.Instance.Inventory.GetItems(typeof(Sled)).OrderBy(e => e.Name);
        foreach (InventoryItem item in allSleds)
        {
            screen.AddText("<b>" + item.Name + "</b>", false);
            // Index 0 is Not Owned and 1 is Owned, so the chosen index becomes the inventory count
            // for the item, and the starting selection is the current count.
            screen.AddSelectionGrid(null, LoadedGame.Inventory[item.ID], new[] { "Not Owned", "Owned" }, delegate (int value) { LoadedGame.Inventory.ResetToValue(item.ID, value); }, -1);

            var sled = (Sled)item;
            screen.AddGroup(() => LoadedGame.Inventory.OwnAny(item.ID), new DesignConsoleControl[]
                {
                    CreateSledUpgradeControl("Speed", sled.SpeedUpgradeID),
                    CreateSledUpgradeControl("Spin", sled.SpinUpgradeID),
                    CreateSledUpgradeControl("Traction", sled.TractionUpgradeID),
                    CreateSledUpgradeControl("Gas", sled.GasUpgradeID),
                });
        }

        parameters.Displayer.PushScreen(screen);
    }

    private DesignConsoleControl CreateSledUpgradeControl(string name, string id)
    {
        // Offers levels 0 to 3 and stores the chosen index as the count for the upgrade ID built
        // by Sled, such as Lynx2000Sled_speed; Sled.GetStats treats 0 as no upgrade.
        return new DesignConsoleSelectionGridControl(name, LoadedGame.Inventory[id], new[] { "0", "1", "2", "3" }, delegate (int value) { LoadedGame.Inventory.ResetToValue(id, value); }, 4);
    }

    private void GotoGear(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        var screen = new DesignConsoleScreen("Gear");

        var allGear = Catalog.Instance.Inventory.GetItems(typeof(Gear)).OrderBy(e => e.Name);
        foreach (InventoryItem item in allGear)
        {
            screen.AddText("<b>" + item.Name + "</b>", false);
            screen.AddSelectionGrid(null, LoadedGame.Inventory[item.ID], new[] { "Not Owned", "Owned" }, delegate (int value) { LoadedGame.Inventory.ResetToValue(item.ID, value); }, -1);
        }

        parameters.Displayer.PushScreen(screen);
    }

    private void GotoLevels(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        var screen = new DesignConsoleScreen("Levels");

        // Unlike sleds and gear, levels keep catalog order.
        var allLevels = Catalog.Instance.Inventory.GetItems(typeof(Level));
        foreach (InventoryItem item in allLevels)
        {
            screen.AddText("<b>" + item.Name + "</b>", false);
            screen.AddSelectionGrid(null, LoadedGame.Inventory[item.ID], new[] { "Locked", "Unlocked" }, delegate (int value) { LoadedGame.Inventory.ResetToValue(item.ID, value); }, -1);

            // The location data is fetched once while the screen is built, but the text controls
            // use lambdas, so the bit counts are recomputed from that same object each time and
            // read 0 after the reset button clears it.
            var data = LoadedGame.LocationDatas.GetLocationData(item.ID);
            screen.AddGroup(() => LoadedGame.Inventory.OwnAny(item.ID),
                new DesignConsoleTextControl(() => "Coins Collected: " + Rebar.Util.BitSetUtil.NumberOfBitsSet(data.CoinsCollected), false),
                new DesignConsoleTextControl(() => "Goats Collected: " + Rebar.Util.BitSetUtil.NumberOfBitsSet(data.GoatsCollected), false),
                new DesignConsoleButtonControl("Reset Collectables", () =>
                    {
                        data.CoinsCollected.Clear();
	                    data.GoatsCollected.Clear();
                    }));
        }

        parameters.Displayer.PushScreen(screen);
    }
}
