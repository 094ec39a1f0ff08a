/*
 * Holds tunable gameplay values as a serializable object reached through a lazily created static
 * instance. ValueOverride pairs a key with an expression and an integer priority, whose two named
 * levels are gear and boost. The first read of Instance loads the object from the save slot index
 * stored in PlayerPrefs. ResetToDefaults and LoadFromInstance both replace that static instance,
 * so later Instance reads return the new object.
 */
using Rebar;
using Rebar.Util;
using System.Collections.Generic;
using UnityEngine;

public class ValueOverride
{
    public readonly string Key;
    public readonly string Expression;
    public readonly int Priority;

    public const int PriorityGear = 0;
    public const int PriorityBoost = 1;

    public ValueOverride(int priority, string key, string expression)
    {
        Key = key;
        Priority = priority;
        Expression = expression;
    }
}

[System.Serializable]
public class GameplayConfigurationConstants : DefaultGameplayConfigurationConstants
{
    private static GameplayConfigurationConstants instance;

    public float SledCrashTorque = 1000.0f;
    public float SledCrashMaxSpin = 100.0f;
    public float SnowMultiplier = 1.0f;
    public float SledGasUsageWhileThrottling = 1.0f;
    public float SledGasUsageWhileIdling = 0.5f;

    public bool SpinInvertAir = false;
    public bool SpinInvertGround = false;
    public bool ReversedControls = false;
    public bool PlayPlaceholderSounds = false;

    public Dictionary<SoundCategory, float> CategoryVolumes = new Dictionary<SoundCategory, float>()
        {
            { SoundCategory.Music, -5 },
            { SoundCategory.UI, 0 },
            { SoundCategory.Game, 0 },
            { SoundCategory.Environment, 0 },
            { SoundCategory.Rider, 0 },
            { SoundCategory.Weather, 0 },
            { SoundCategory.SledSurface, 0 },
            { SoundCategory.Engine, 0 },
        };

    public float MasterVolume = 0;

    public float Gravity = -15;
    public float HopForce = 60;
    public SerializableVector2 HopOffset = new SerializableVector2(-0.25f, 0);

    public bool OverrideSeed = false;
    public int OverrideSeedValue = 0;
    public bool NotificationsImmediate = false;

    public static GameplayConfigurationConstants Instance
    {
        get
        {
            if (instance == null)
            {
                // With no stored slot, -1 is passed to Initialize; the result is cached, so
                // PlayerPrefs is read again only while the cached value is null.
                var index = PlayerPrefs.GetInt("GameplayConfigurationConstantsSaveSlot", -1);
                instance = GameplayConfigurationConstantsManager.Initialize<GameplayConfigurationConstants>(index);
            }
            return instance;
        }
    }

    public override GameplayConfigurationConstantsManager.IConstants ResetToDefaults()
    {
        return (instance = new GameplayConfigurationConstants());
    }

    public override GameplayConfigurationConstantsManager.IConstants LoadFromInstance(GameplayConfigurationConstantsManager.IConstants value)
    {
        // A null value, or one of another IConstants type, falls back to fresh defaults, so this
        // call never leaves the static instance null.
        var text = (value as GameplayConfigurationConstants) ?? new GameplayConfigurationConstants();
        instance = text;
        return text;
    }
}
