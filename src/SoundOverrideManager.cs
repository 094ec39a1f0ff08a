/*
 * Resolves each SoundEffect to a SoundEffectInfo holding a resource name, mixer category, volume,
 * placeholder flag and optional distance dropoff. A static default table, built with per-category
 * helper functions, is the base layer. Three settable SoundOverrideSet layers for gear, sled and
 * location sit above it and are checked in that order, and the first match wins. Each
 * SoundOverrideSet is built from a parsed dictionary and accepts only effect names that already
 * have a default. It starts every entry from a deep copy of that default, so fields it leaves out
 * carry over. SoundManager.PlaySound reads the resolved info to load, scale and position the clip.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Rebar.Util;

/// <summary>
/// Control overrides for sound effects by linking game effects to sound files at runtime.
/// Gear overrides take precedence over sled overrides, which take precedence over location overrides, which take precedence over the defaults.
/// </summary>
public class SoundOverrideManager {
    #region Defaults

    // SFX references to RESOURCE NAMES.
    private static Dictionary<SoundEffect, SoundEffectInfo> DefaultSoundEffectMappings = new Dictionary<SoundEffect, SoundEffectInfo>
    {
        // Direct mapping default sound names expected to be used by SFX built from game events:
        { SoundEffect.GameplaySledAccel, Engine("SFX_Gameplay_Sled_Accel") },
        { SoundEffect.GameplaySledDecel, Engine("SFX_Gameplay_Sled_Decel") },
        { SoundEffect.GameplaySledFull, Engine("SFX_Gameplay_Sled_Full") },
        { SoundEffect.GameplaySledIdle, Engine("SFX_Gameplay_Sled_Idle") },
        { SoundEffect.GameplaySledStruggle, Engine("SFX_Gameplay_Sled_Struggle") },
        { SoundEffect.GameplaySledLaboring, Engine("SFX_Gameplay_Sled_Labor") },
        { SoundEffect.GameplaySledOutOfGas, Engine("SFX_Gameplay_Sled_Dying") },
        { SoundEffect.GameplayLowGasWarning, Game("SFX_Gameplay_Sled_GasLow") },
        { SoundEffect.GameplaySurfaceRopeBridge, SledSurface("SFX_Gameplay_Bridge_Wood") },
        { SoundEffect.GameplayCollectGas, Game("SFX_Gameplay_Gas") },
        { SoundEffect.GameplayCollectCoin1, Game("SFX_Gameplay_Coin_01") },
        { SoundEffect.GameplayCollectCoin2, Game("SFX_Gameplay_Coin_02") },
        { SoundEffect.GameplayCollectCoin3, Game("SFX_Gameplay_Coin_03") },
        { SoundEffect.GameplayCollectCoin4, Game("SFX_Gameplay_Coin_04") },
        { SoundEffect.GameplaySledCrash1, Game("SFX_Gameplay_SledCrash_01") },
        { SoundEffect.GameplaySledCrash2, Game("SFX_Gameplay_SledCrash_01") },
        { SoundEffect.GameplaySledCrash3, Game("SFX_Gameplay_SledCrash_01") },
        { SoundEffect.GameplayRiderCrash1, Game("SFX_Gameplay_RiderCrash_01") },

        // UI
        { SoundEffect.UIClickBack, UI("SFX_UI_Click_Back") },
        { SoundEffect.UIClickForward, UI("SFX_UI_Click_Forward") },
        { SoundEffect.UISwipe, UI("SFX_UI_Swipe") },
        { SoundEffect.UISwitchGear, UI("SFX_UI_Reskin") },
        { SoundEffect.UISwitchSleds, UI("SFX_UI_Swipe") },
        { SoundEffect.UISwitchSkins, UI("SFX_UI_Swipe") },

        // Challenges
        { SoundEffect.GameplayChallengeComplete, Game("SFX_UI_Challenge_Complete") },
        { SoundEffect.UINewChallengeAvailable, UI("SFX_UI_Challenge_New") },
        { SoundEffect.UIUndocumentedChallengeComplete, UI("SFX_UI_Challenge_Complete") },
        { SoundEffect.UIAchievementAchieved, UI("SFX_UI_Achievement") },

        // Snowglobe
        { SoundEffect.UISnowglobeShake, UI("SFX_Snowglobe_Shake") },
        { SoundEffect.UISnowglobeNewGear, UI("SFX_Snowglobe_Item_Character") },
        { SoundEffect.UISnowglobeNewSkin, UI("SFX_Snowglobe_Item_Sled") },
        { SoundEffect.UISnowglobeDuplicate, UI("SFX_Snowglobe_Item_Existing") },
        { SoundEffect.UISnowglobeRemove, UI("SFX_Snowglobe_Remove") },
        { SoundEffect.UISnowglobeReplace, UI("SFX_Snowglobe_Replace") },
        { SoundEffect.UICrystalCrack1, UI("SFX_Crystal_Crack_01") },
        { SoundEffect.UICrystalCrack2, UI("SFX_Crystal_Crack_02") },
        { SoundEffect.UICrystalCrack3, UI("SFX_Crystal_Crack_03") },
        { SoundEffect.UICrystalCrack4, UI("SFX_Crystal_Crack_04") },
        { SoundEffect.UICrystalExplode, UI("SFX_Crystal_Explode") },
        
        // Sled hops and lands
        { SoundEffect.GameplayHop, Game("SFX_Gameplay_Hop") },
        { SoundEffect.GameplayLandedSafely, Game("SFX_Gameplay_Sled_Land") },

        // Hotspot tricks
        { SoundEffect.GameplayTrick1, Game("SFX_Gameplay_Trick_01") },
        { SoundEffect.GameplayTrick2, Game("SFX_Gameplay_Trick_02") },
        { SoundEffect.GameplayTrick3, Game("SFX_Gameplay_Trick_03") },
        { SoundEffect.GameplayTrick4, Game("SFX_Gameplay_Trick_04") },
        { SoundEffect.GameplayTrickCoinsNegative1, Game("SFX_Gameplay_Coins_Lose_01") },
        { SoundEffect.GameplayTrickCoinsNegative2, Game("SFX_Gameplay_Coins_Lose_02") },
        { SoundEffect.GameplayTrickCoinsNegative3, Game("SFX_Gameplay_Coins_Lose_03") },

        // Rider crashing without sled
        { SoundEffect.GameplayRiderHeavyLanding1, Rider("SFX_Gameplay_Grunt_01") },
        { SoundEffect.GameplayRiderHeavyLanding2, Rider("SFX_Gameplay_Grunt_02") },
        { SoundEffect.GameplayRiderHeavyLanding3, Rider("SFX_Gameplay_Grunt_03") },
        { SoundEffect.GameplayRiderHeavyLanding4, Rider("SFX_Gameplay_Grunt_04") },

        // Surfaces
        { SoundEffect.GameplaySurfaceStoneBridge, SledSurface("SFX_Gameplay_Bridge_Stone") },
        { SoundEffect.GameplayRopeBridgeBreak, Game("SFX_Gameplay_Bridge_Wood_Break") },
        { SoundEffect.GameplaySnowmanPartBreak, Game("SFX_Gameplay_Snowman_Hit", 0.5f) },
        { SoundEffect.GameplayScarecrowPartBreak, Game("SFX_Gameplay_Hay_Hit") },
        { SoundEffect.GameplayScarecrowBounce, Game("SFX_Gameplay_Scarecrow_Boing") },
        { SoundEffect.GameplayScarecrowBend, Game("SFX_Gameplay_Scarecrow_Bend") },
        { SoundEffect.GameplayHaybaleHit, Game("SFX_Gameplay_Hay_Hit") },
        { SoundEffect.GameplayBarrelHit, Game("SFX_Gameplay_Barrel_Hit") },
        { SoundEffect.GameplayPumpkinHit1, Game("SFX_Gameplay_Pumpkin_Hit_01") },
        { SoundEffect.GameplayPumpkinHit2, Game("SFX_Gameplay_Pumpkin_Hit_02") },
        { SoundEffect.GameplayPumpkinHit3, Game("SFX_Gameplay_Pumpkin_Hit_03") },
        { SoundEffect.GameplayPumpkinHit4, Game("SFX_Gameplay_Pumpkin_Hit_04") },
        { SoundEffect.GameplayBarn, Game("SFX_Gameplay_Barn") },
        { SoundEffect.GameplayCampfireHit, Game("SFX_Gameplay_Campfire_Hit") },
        
        // Water
        { SoundEffect.GameplayGeyserSpew, Game("SFX_Geyser_Shoot", 1, false, new SoundOverrideManager.DropoffInfo(20, 250)) },
        { SoundEffect.GameplayGeyserFlow, Game("SFX_Geyser_Flow", 1, false, new SoundOverrideManager.DropoffInfo(20, 250)) },
        { SoundEffect.GameplayWaterHit, Game("SFX_Gameplay_Water_Hit", 1, false, new SoundOverrideManager.DropoffInfo(20, 250)) },
        { SoundEffect.GameplayWaterSink, Game("SFX_Gameplay_Water_Sink") },
        { SoundEffect.GameplayLavaHit, Game("SFX_Gameplay_Lava_Hit", 1, false, new SoundOverrideManager.DropoffInfo(20, 250)) },
        { SoundEffect.GameplayLavaSink, Game("SFX_Gameplay_Lava_Sink") },

        // Volcano
        { SoundEffect.GameplayVolcanoLava, Game("SFX_Volcano_Lava", 1, false, new SoundOverrideManager.DropoffInfo(60, 300)) },
        { SoundEffect.GameplayVolcanoFireball, Game("SFX_Volcano_Fireball", 1, false, new SoundOverrideManager.DropoffInfo(40, 300)) },

        // Animals
        { SoundEffect.GameplayMoose, Environment("SFX_Gameplay_Moose") },
        { SoundEffect.GameplayGoat, Game("SFX_Gameplay_Goat") },
    };

    /// <summary>
    /// Each of these helpers builds a new SoundEffectInfo, so each table entry owns its own object;
    /// they differ only in the Category they assign.
    /// </summary>
    private static SoundEffectInfo Music(string name, float volume = 1, bool placeholder = false, DropoffInfo dropoffInfo = null)
    {
        var info = new SoundEffectInfo();

        info.Name = name;
        info.Category = SoundCategory.Music;
        info.Volume = volume;
        // A name ending in "_placeholder" marks the sound as a placeholder even when the flag is
        // false; for example "Foo_placeholder" with placeholder false gives true, while
        // "Foo_Placeholder" does not count because the check is case-sensitive. SoundManager plays
        // placeholders at zero volume unless PlayPlaceholderSounds is set.
        info.Placeholder = placeholder || name.EndsWith("_placeholder");
        info.DropoffInfo = dropoffInfo;

        return info;
    }

    private static SoundEffectInfo UI(string name, float volume = 1, bool placeholder = false, DropoffInfo dropoffInfo = null)
    {
        var info = new SoundEffectInfo();

        info.Name = name;
        info.Category = SoundCategory.UI;
        info.Volume = volume;
        info.Placeholder = placeholder || name.EndsWith("_placeholder");
        info.DropoffInfo = dropoffInfo;

        return info;
    }

    private static SoundEffectInfo Game(string name, float volume = 1, bool placeholder = false, DropoffInfo dropoffInfo = null)
    {
        var info = new SoundEffectInfo();

        info.Name = name;
        info.Category = SoundCategory.Game;
        info.Volume = volume;
        info.Placeholder = placeholder || name.EndsWith("_placeholder");
        info.DropoffInfo = dropoffInfo;

        return info;
    }

    private static SoundEffectInfo Environment(string name, float volume = 1, bool placeholder = false, DropoffInfo dropoffInfo = null)
    {
        var info = new SoundEffectInfo();

        info.Name = name;
        info.Category = SoundCategory.Environment;
        info.Volume = volume;
        info.Placeholder = placeholder || name.EndsWith("_placeholder");
        info.DropoffInfo = dropoffInfo;

        return info;
    }

    private static SoundEffectInfo Rider(string name, float volume = 1, bool placeholder = false, DropoffInfo dropoffInfo = null)
    {
        var info = new SoundEffectInfo();

        info.Name = name;
        info.Category = SoundCategory.Rider;
        info.Volume = volume;
        info.Placeholder = placeholder || name.EndsWith("_placeholder");
        info.DropoffInfo = dropoffInfo;

        return info;
    }

    private static SoundEffectInfo Weather(string name, float volume = 1, bool placeholder = false, DropoffInfo dropoffInfo = null)
    {
        var info = new SoundEffectInfo();

        info.Name = name;
        info.Category = SoundCategory.Weather;
        info.Volume = volume;
        info.Placeholder = placeholder || name.EndsWith("_placeholder");
        info.DropoffInfo = dropoffInfo;

        return info;
    }

    private static SoundEffectInfo SledSurface(string name, float volume = 1, bool placeholder = false, DropoffInfo dropoffInfo = null)
    {
        var info = new SoundEffectInfo();

        info.Name = name;
        info.Category = SoundCategory.SledSurface;
        info.Volume = volume;
        info.Placeholder = placeholder || name.EndsWith("_placeholder");
        info.DropoffInfo = dropoffInfo;

        return info;
    }

    private static SoundEffectInfo Engine(string name, float volume = 1, bool placeholder = false, DropoffInfo dropoffInfo = null)
    {
        var info = new SoundEffectInfo();

        info.Name = name;
        info.Category = SoundCategory.Engine;
        info.Volume = volume;
        info.Placeholder = placeholder || name.EndsWith("_placeholder");
        info.DropoffInfo = dropoffInfo;

        return info;
    }

    #endregion

    #region SoundEffectInfo
    /// <summary>
    /// Distance attenuation settings that SoundManager copies onto an AudioSource; a sound with no
    /// DropoffInfo is played with spatial blend 0, that is, not positioned.
    /// </summary>
    public class DropoffInfo : ICloneable
    {
        /// <summary>
        /// These initializers are always overwritten by the only constructor, so the constructor's
        /// defaults are the effective ones: 20 to 250 units, logarithmic rolloff and a fully 3D
        /// blend of 1.
        /// </summary>
        public float SpatialBlend = 1.0f;
        public float MinDistance = 20.0f;
        public float MaxDistance = 250.0f;
        public AudioRolloffMode RolloffMode;

        /// <summary>
        /// The default table passes only the two distances, for example (60, 300) for volcano lava,
        /// so those entries keep logarithmic rolloff and a spatial blend of 1.
        /// </summary>
        public DropoffInfo(float minDistance = 20.0f, float maxDistance = 250.0f, AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic, float spatialBlend = 1.0f)
        {
            this.MinDistance = minDistance;
            this.MaxDistance = maxDistance;
            this.SpatialBlend = spatialBlend;
            this.RolloffMode = rolloffMode;
        }

        #region Cloning
        object ICloneable.Clone()
        {
            // A shallow copy is complete here because every field is a value type.
            return this.MemberwiseClone();
        }

        public DropoffInfo Clone()
        {
            return (DropoffInfo)this.MemberwiseClone();
        }
        #endregion
    }

    /// <summary>
    /// Resolved description of one sound: Name is the resource name handed to
    /// SoundLoader.LoadSound, Category picks the mixer group, and Volume is multiplied into the
    /// caller's volume in SoundManager.PlaySound.
    /// </summary>
    public class SoundEffectInfo : ICloneable
    {
        public string Name;
        public SoundCategory Category;
        public float Volume;
        public bool Placeholder;
        public DropoffInfo DropoffInfo;

        #region Cloning
        object ICloneable.Clone()
        {
            // The interface form routes to the typed Clone so both give the same deep copy.
            return this.Clone();
        }

        public SoundEffectInfo Clone()
        {
            var result = (SoundEffectInfo)this.MemberwiseClone();
            // DropoffInfo is a reference type, so it is cloned as well; without this, an override
            // copied from a default would share the default's dropoff object and a change to one
            // would show in the other.
            result.DropoffInfo = this.DropoffInfo != null ? this.DropoffInfo.Clone() : null;
            return result;
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// A null set is skipped during lookup, so assigning null removes that layer.
    /// </summary>
    public static SoundOverrideSet GearOverrides { get; set; }
    public static SoundOverrideSet SledOverrides { get; set; }
    public static SoundOverrideSet LocationOverrides { get; set; }

    /// <summary>
    /// When no layer and no default has the effect, this logs an error and returns null to the
    /// caller.
    /// </summary>
    public static SoundEffectInfo GetSoundEffectInfo(SoundEffect effect) {
        var result = GetOverrideOrDefaultSoundName(effect);
        if (result == null) {
            Debug.LogError("No sound name specified for " + effect);
        }
        return result;
    }
    
    /// <summary>
    /// Returns the default sound effect info (mapping, category, volume) specified for the given effect's name.
    /// </summary>
    /// <returns>The default sound effect info.</returns>
    /// <param name="effect">Effect.</param>
    public static SoundEffectInfo GetDefaultSoundEffectInfo(SoundEffect effect) {
        // Reads only the built-in table and ignores every override layer; SoundOverrideSet uses it
        // as the base that each override is copied from, with null passed as the fallback for
        // effects missing from the table.
        return DefaultSoundEffectMappings.Get(effect, null);
    }


    #region Mapping retrieval

    /// <summary>
    /// Checks gear, then sled, then location, then the defaults, and stops at the first non-null
    /// result. For example, if only the sled and location sets define GameplayHop, the sled entry
    /// is returned and the location set is never consulted.
    /// </summary>
    private static SoundEffectInfo GetOverrideOrDefaultSoundName(SoundEffect effect) {
        var result = GetOverride(GearOverrides, effect);
        if (result == null) {
            result = GetOverride(SledOverrides, effect);
        }
        if (result == null) {
            result = GetOverride(LocationOverrides, effect);
        }
        if (result == null) {
            return DefaultSoundEffectMappings.Get(effect, null);
        }
        return result;
    }

    private static SoundEffectInfo GetOverride(SoundOverrideSet overrides, SoundEffect effect) {
        if (overrides == null) {
            return null;
        }
        return overrides.GetOverride(effect);
    }
    #endregion
}

/// <summary>
/// A single override layer, filled only in its constructor; lookups afterwards just read the
/// mapping.
/// </summary>
public class SoundOverrideSet {
    private Dictionary<SoundEffect, SoundOverrideManager.SoundEffectInfo> mapping;

    /// <summary>
    /// Each key of the definition is a SoundEffect name. Each value is either a dictionary of
    /// fields or any other value that is taken as the resource name.
    /// </summary>
    public SoundOverrideSet(Dictionary<string, object> definition) {
        mapping = new Dictionary<SoundEffect, SoundOverrideManager.SoundEffectInfo>();
        // A null definition gives an empty set, so every lookup falls through to the next layer.
        if (definition == null) {
            return;
        }

        foreach (var pair in definition) {
            SoundEffect key;
            try {
                // Enum.Parse is case-sensitive here and also accepts numeric strings, so
                // "gameplayhop" is rejected while a digit string parses to that enum value. A
                // rejected key is logged and skipped rather than stopping the whole set.
                key = (SoundEffect)Enum.Parse(typeof(SoundEffect), pair.Key);
            } catch (Exception) {
                Debug.LogError(pair.Key + " is not a valid sound effect name");
                continue;
            }

            // Only effects present in the default table can be overridden; the default supplies
            // every field the definition leaves out.
            var defaultInfo = SoundOverrideManager.GetDefaultSoundEffectInfo(key);
            if (defaultInfo == null) {
                Debug.LogError(pair.Key + " has no default sound mapping");
                continue;
            }
            // Working on a clone keeps the shared default table unchanged by this set.
            var info = defaultInfo.Clone();
                
			// A dictionary value may set name, category, volume and placeholder. Dropoff is never
			// read from it, so the default's dropoff always carries over.
			var map = pair.Value as Dictionary<string, object>;
            if (map != null) {
                info.Name = map.Get("name", info.Name);
                info.Category = map.Get("category", info.Category);
                info.Volume = map.Get("volume", info.Volume);
                // For example {"volume": 0.5} keeps the default name and category and sets volume
                // to 0.5. A "placeholder" of false is still turned to true when the resulting name
                // ends in "_placeholder".
                info.Placeholder = map.Get("placeholder", info.Placeholder) || info.Name.EndsWith("_placeholder");
            }
            else {
                // A plain value replaces only the name and keeps the default category, volume and
                // dropoff. Here the placeholder flag can only be turned on, never off.
                info.Name = StringUtil.SafeToString(pair.Value);
                info.Placeholder = info.Placeholder || info.Name.EndsWith("_placeholder");
            }

            // Indexer assignment means a later key that parses to the same effect, such as its
            // numeric form, replaces the earlier entry instead of throwing.
            mapping[key] = info;
        }
    }

    /// <summary>
    /// Returns an override if it exists in the set, null otherwise.
    /// </summary>
    /// <returns>The override.</returns>
    /// <param name="effect">Effect.</param>
    public SoundOverrideManager.SoundEffectInfo GetOverride(SoundEffect effect) {
        return mapping.Get(effect, null);
    }

    /// <summary>
    /// Gets the overridden effects.
    /// </summary>
    /// <value>The overridden effects.</value>
    public IEnumerable<SoundEffect> OverriddenEffects
    {
        get
        {
            // Lists only keys that parsed and had a default, as a live view of the mapping's keys.
            return mapping.Keys;
        }
    }
}
