/*
 * Describes a sled from its catalog dictionary: base stats under stats, four upgrade tier lists,
 * and the inventory IDs that store each upgrade's level. Stat calculation picks one tier
 * dictionary per upgrade level and adds that stat's value from all four tiers to the base. It then
 * passes the sum through a catalog expression chosen by stat group. The save-based and maximum
 * overloads only work out the levels and hand them to the integer overload.
 */
using Rebar;
using Rebar.Config;
using Rebar.Util;
using System;
using System.Collections.Generic;
using System.Linq;

public class Sled : InventoryItem
{
    public const string DefaultSledID = "Lynx2000Sled";
    public const string TutorialSledID = "M6000SESled";

    /// <summary>
    /// Each format takes the sled ID, so DefaultSledID yields upgrade IDs such as
    /// Lynx2000Sled_speed and Lynx2000Sled_gas.
    /// </summary>
    const string SpeedUpgradeFormat = "{0}_speed";
    const string SpinUpgradeFormat = "{0}_spin";
    const string TractionUpgradeFormat = "{0}_traction";
    const string GasUpgradeFormat = "{0}_gas";

    public float Acceleration;
    public float MaxSpeed;
    public float Torque;
    public float MaxSpin;
    public float TreadSize;
    public float Traction;
    public float FuelCapacity;

    public string GameResources;

    public List<object> SpeedUpgrades;
    public List<object> SpinUpgrades;
    public List<object> TractionUpgrades;
    public List<object> GasUpgrades;

    public string AvailabilityDescription;
    public SoundOverrideSet Sounds;

    public Sled(Dictionary<string, object> dict, int index)
        : base(dict, index)
    {
        AvailabilityDescription = dict.Get("availabilityDescription", "NOT AVAILABLE YET");
        GameResources = dict.Get("gameResources", (string)null);

        // A missing upgrade list becomes empty, which makes GetUpgrade return an empty tier and
        // gives that upgrade a maximum level of 0.
        SpeedUpgrades = dict.Get("speed", new List<object>());
        SpinUpgrades = dict.Get("spin", new List<object>());
        TractionUpgrades = dict.Get("traction", new List<object>());
        GasUpgrades = dict.Get("gas", new List<object>());

        var stats = dict.Get("stats", new Dictionary<string, object>());
        Acceleration = stats.Get("acceleration", 0.0f);
        MaxSpeed = stats.Get("maxSpeed", 0.0f);
        Torque = stats.Get("torque", 0.0f);
        MaxSpin = stats.Get("maxSpin", 0.0f);
        Traction = stats.Get("traction", 0.0f);
        TreadSize = stats.Get("treadSize", 0.0f);
        FuelCapacity = stats.Get("fuelCapacity", 0.0f);

        Sounds = new SoundOverrideSet(dict.Get("sounds", (Dictionary<string, object>)null));
    }

    public string SpeedUpgradeID
    {
        get { return string.Format(SpeedUpgradeFormat, ID); }
    }

    public string SpinUpgradeID
    {
        get { return string.Format(SpinUpgradeFormat, ID); }
    }

    public string TractionUpgradeID
    {
        get { return string.Format(TractionUpgradeFormat, ID); }
    }

    public string GasUpgradeID
    {
        get { return string.Format(GasUpgradeFormat, ID); }
    }

    public void GetMaxStats(out float acceleration, out float maxSpeed, out float torque, out float maxSpin, out float treadSize, out float angleFactor, out float fuelCapacity)
    {
        // A list's Count is its highest level, since level n reads entry n - 1, so these values
        // select the last tier of each list.
        int maxSpeedUpgradeLevel = SpeedUpgrades.Count;
        int maxSpinUpgradeLevel = SpinUpgrades.Count;
        int maxTractionUpgradeLevel = TractionUpgrades.Count;
        int maxGasUpgradeLevel = GasUpgrades.Count;
        GetStats(maxSpeedUpgradeLevel, maxSpinUpgradeLevel, maxTractionUpgradeLevel, maxGasUpgradeLevel, out acceleration, out maxSpeed, out torque, out maxSpin, out treadSize, out angleFactor, out fuelCapacity);
    }

    public void GetStats(SaveGame saveGame, out float acceleration, out float maxSpeed, out float torque, out float maxSpin, out float treadSize, out float angleFactor, out float fuelCapacity)
    {
        // The levels are the inventory counts under the derived upgrade IDs, the same counts the
        // design console grids set.
        int engineLevel = saveGame.Inventory[SpeedUpgradeID];
        int chasisLevel = saveGame.Inventory[SpinUpgradeID];
        int trackLevel = saveGame.Inventory[TractionUpgradeID];
        int gasLevel = saveGame.Inventory[GasUpgradeID];
        GetStats(engineLevel, chasisLevel, trackLevel, gasLevel, out acceleration, out maxSpeed, out torque, out maxSpin, out treadSize, out angleFactor, out fuelCapacity);
    }

    public void GetStats(int engineLevel, int chasisLevel, int trackLevel, int gasLevel, out float acceleration, out float maxSpeed, out float torque, out float maxSpin, out float treadSize, out float angleFactor, out float fuelCapacity)
    {
        var speed = GetUpgrade(SpeedUpgrades, engineLevel);
        var spin = GetUpgrade(SpinUpgrades, chasisLevel);
        var traction = GetUpgrade(TractionUpgrades, trackLevel);
        var gas = GetUpgrade(GasUpgrades, gasLevel);

        var context = new EvaluatorVariables();
        // The shared context's value variable is overwritten before each call, and the original
        // number is the fallback handed to GetValue.
        Func<float, string, float> modifyValue = (original, modification) =>
            {
                context["value"] = original;
                return (float)Catalog.Instance.GetValue(modification, context, original);
            };

        // Example: a base Acceleration of 10 plus a speed tier acceleration of 2, with no other
        // tiers, gives 12 as value for SledStats.Speed. Only tread size skips modifyValue, and
        // angleFactor comes from the traction stat.
        acceleration = modifyValue(Acceleration + CombineUpgrades("acceleration", speed, spin, traction, gas), "SledStats.Speed");
        maxSpeed = modifyValue(MaxSpeed + CombineUpgrades("maxSpeed", speed, spin, traction, gas), "SledStats.Speed");
        torque = modifyValue(Torque + CombineUpgrades("torque", speed, spin, traction, gas), "SledStats.Spin");
        maxSpin = modifyValue(MaxSpin + CombineUpgrades("maxSpin", speed, spin, traction, gas), "SledStats.Spin");
        treadSize = TreadSize + CombineUpgrades("treadSize", speed, spin, traction, gas);
        angleFactor = modifyValue(Traction + CombineUpgrades("traction", speed, spin, traction, gas), "SledStats.Traction");
        fuelCapacity = modifyValue(FuelCapacity + CombineUpgrades("fuelCapacity", speed, spin, traction, gas), "SledStats.Gas");
    }

    private Dictionary<string, object> GetUpgrade(List<object> list, int level)
    {
        // A level of 0 or less, or an empty list, gives an empty tier that adds 0 to every stat.
        // Levels past the end clamp to the last entry, so level 5 of a three-entry list reads
        // index min(4, 2) = 2.
        var index = level - 1;
        if (list.Count > 0 && index >= 0)
            return (Dictionary<string, object>)list[UnityEngine.Mathf.Min(index, list.Count - 1)];
        else
            return new Dictionary<string, object>();
    }

    private float CombineUpgrades(string statKey, Dictionary<string, object> speed, Dictionary<string, object> spin, Dictionary<string, object> traction, Dictionary<string, object> gas)
    {
        // Any upgrade category can change any stat, since the same key is read from all four
        // tiers; a missing key counts as 0.
        var speedStat = speed.Get(statKey, 0.0f);
        var spinStat = spin.Get(statKey, 0.0f);
        var tractionStat = traction.Get(statKey, 0.0f);
        var gasStat = gas.Get(statKey, 0.0f);
        return speedStat + spinStat + tractionStat + gasStat;
    }
}
