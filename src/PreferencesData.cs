/*
 * Holds player preferences, with defaults for level, gear and sled. Validate replaces any of these
 * IDs not found in the catalog inventory with its default and clears an unknown trial gear ID. It
 * also forces ShownTutorials to exactly TutorialSetLength entries before running the base
 * validation.
 */
using System;
using Rebar.Saving;
using UnityEngine.Serialization;
using System.Collections.Generic;

[System.Serializable]
public class PreferencesData : ReflectionSerializable
{
    public int TotalPlayTime;
    public bool SoundsDisabled;
    public bool MusicDisabled;
    public bool VibrationDisabled;

    private const int TutorialSetLength = 1;

    [TrivialValue("TutorialLevel")]
    public string CurrentLevel = "TutorialLevel";

    [TrivialValue("StandardGear")]
    public string SelectedGear = "StandardGear";

    /// <summary>
    /// Null means no trial gear; Validate keeps null and clears any ID the catalog does not know.
    /// </summary>
    [Optional]
    public string InternalTrialGearID = null;


    [TrivialValue("Lynx2000Sled")]
    public string CurrentSled = "Lynx2000Sled";

    public Dictionary<string, string> SelectedSledSkins = new Dictionary<string, string>();

    public UInt64[] ShownTutorials = new UInt64[TutorialSetLength];

    public List<string> NotifiedStoreItemIDs = new List<string>();

    public List<string> NotifiedInventoryItemIDs = new List<string>();

    public override bool Validate()
    {
        if (Catalog.Instance.Inventory.Get(CurrentLevel) == null)
        {
            CurrentLevel = "TutorialLevel";
        }
        if (Catalog.Instance.Inventory.Get(SelectedGear) == null)
        {
            SelectedGear = "StandardGear";
        }
        if (InternalTrialGearID != null && Catalog.Instance.Inventory.Get(InternalTrialGearID) == null)
        {
            InternalTrialGearID = null;
        }
        if (Catalog.Instance.Inventory.Get(CurrentSled) == null)
        {
            CurrentSled = "Lynx2000Sled";
        }
        if (ShownTutorials == null)
        {
            ShownTutorials = new UInt64[TutorialSetLength];
        }
        // Array.Resize keeps existing values up to the new length and fills added slots with zero.
        if (ShownTutorials.Length != TutorialSetLength)
        {
            Array.Resize(ref ShownTutorials, TutorialSetLength);
        }

        return base.Validate();
    }
}
