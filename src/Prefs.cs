/*
 * Wraps the save's PreferencesData with gear and sled-skin logic. The effective gear is the trial
 * gear while a trial runs or is expiring, and otherwise the stored selection. Changing the
 * effective gear swaps the ValueOverrides it registers with the save's ValueOverrideManager. Skin
 * lookup falls back to the first owned skin for a sled and saves that choice.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;
using Rebar.Config;
using Rebar.Util;

// Player preferences and associated values that call be modified via the options UI.

public class Prefs
{
    private const string CurrentUpgradeFormat = "Current{0}UpgradeForSled{1}";
    private readonly SaveGame Game;
    public readonly ItemNotificationManager ItemNotifications;

    public Prefs(SaveGame game)
    {
        Game = game;
        // The notification manager reads Game.PreferencesData while it is constructed, so SaveGame
        // must assign PreferencesData before it builds Prefs.
        ItemNotifications = new ItemNotificationManager(game);
    }

    public PreferencesData Data { get { return Game.PreferencesData; } }

    /// <summary>
    /// Checks for an active trial. The trial gear will always be preferred over the current, stored gear.
    /// </summary>
    public string CurrentGear
    {
        get
        {
            if (!string.IsNullOrEmpty(Game.Trial.GearID))
            {
                if (Game.Trial.InProgress() || Game.Trial.Expiring())
                {
                    return Game.Trial.GearID;
                }
            }

            return Data.SelectedGear;
        }
    }

    public void SetCurrentGear(string gearID, bool forTrial = false)
    {
        // The old effective gear is captured first, so a call that leaves the effective gear
        // unchanged keeps the active overrides untouched.
        string oldGearID = CurrentGear;

        if (forTrial)
        {
            Game.Trial.GearID = gearID;
        }
        else
        {
            // A non-trial selection ends any trial first, so CurrentGear then resolves to the
            // stored selection.
            Game.Trial.End();
            Data.SelectedGear = gearID;
        }

        if (CurrentGear != oldGearID)
        {
            if (ActiveGearOverrides != null)
            {
                // The previous gear's overrides are removed before the new gear's are added, so
                // the perks of only one gear are registered through this path at a time.
                foreach (ValueOverride vo in ActiveGearOverrides)
                {
                    Game.ValueOverrideManager.RemoveOverride(vo);
                }
                ActiveGearOverrides = null;
            }

            ActivatePerksForCurrentGear();
        }
    }

    public void BecomeCurrentGame()
    {
        ActivatePerksForCurrentGear();

        MusicManager.SetMusicEnabled(Game);
        SoundManager.SetSoundsEnabled(Game);
        VibrationManager.SetVibrationEnabled(Game);
    }

    /// <summary>
    /// The overrides this class added for the current gear, kept so they can be removed later; null
    /// when none are active.
    /// </summary>
    List<ValueOverride> ActiveGearOverrides;
    private void ActivatePerksForCurrentGear()
    {
        // An unknown or null gear ID finds no gear and adds nothing.
        Gear g = Catalog.Instance.Inventory.Get<Gear>(CurrentGear);
        if (g != null)
        {
            ActiveGearOverrides = g.ValueOverrides;
            if (ActiveGearOverrides != null)
            {
                foreach (ValueOverride vo in ActiveGearOverrides)
                {
                    Game.ValueOverrideManager.AddOverride(vo);
                }
            }
        }
    }

    /// <summary>
    /// Gets the selected sled skin ID for the current sled
    /// </summary>
    public string SelectedSledSkin
    {
        get { return SelectedSkinForSled(Data.CurrentSled); }
    }

    /// <summary>
    /// Gets the selected sled skin ID for a given sled
    /// </summary>
    public string SelectedSkinForSled(string sledID)
    {
        // A missing or empty saved entry triggers the fallback search.
        string skinID = Data.SelectedSledSkins.Get(sledID, string.Empty);
        if (string.IsNullOrEmpty(skinID))
        {
            var skins = Catalog.Instance.Inventory.GetItems<SledSkin>().Where(s => s.SledID == sledID);
            var ownedSkin = skins.Where(s => Game.Inventory.OwnAny(s.ID)).FirstOrDefault();
            if (ownedSkin != null)
            {
                // The first owned skin is saved as the selection, so later calls skip the search.
                Data.SelectedSledSkins[sledID] = skinID = ownedSkin.ID;
            }
            else
            {
                // With no owned skin, a name made of the sled ID plus a fixed suffix is returned
                // and is not saved.
                return sledID + "2017Skin";
            }
        }

        return skinID;
    }
}
