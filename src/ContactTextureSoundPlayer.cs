/*
 * Plays a sound for each physics material this body touches. Horizontal speed sets how loud the
 * sounds are, and contact counts split that loudness across materials. Counts come from
 * BaseContactCounts, which a ContactCounter fills, plus adjustments passed to CountContact. Each
 * Update turns the counts into one volume per material. An ActiveSound for each material starts,
 * retunes or stops its AudioSource as that volume crosses zero. Entries left at zero are dropped
 * at the end of Update.
 */
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

public class ContactTextureSoundPlayer : MonoBehaviour
{

    protected const float DefaultSpeedForMaxVolume = 25.0f;
    protected const float DefaultDeadZone = 2.0f;

    /// <summary>
    /// Raising Volume from zero to a positive value looks up the effect info and starts playback.
    /// Lowering it from positive to zero stops the source and releases it. A change between two
    /// positive values sets the source volume to the new value times the effect's volume setting.
    /// Placeholder effects get a scale of zero when the configuration turns them off.
    /// </summary>
    private class ActiveSound
    {
        public string MaterialName;
        private SoundEffect effect;
        private float volumeScale;
        private AudioSource source;
        private float volume;

        public ActiveSound(string materialName, SoundEffect soundEffect)
        {
            MaterialName = materialName;
            effect = soundEffect;
        }

        public float Volume
        {
            get
            {
                return volume;
            }
            set
            {
                if (volume != value)
                {
                    if (volume <= 0 && value > 0)
                    {
                        var info = SoundOverrideManager.GetSoundEffectInfo(effect);
                        volumeScale = info.Volume;
                        if (info.Placeholder && !GameplayConfigurationConstants.Instance.PlayPlaceholderSounds)
                        {
                            volumeScale = 0;
                        }
                        source = SoundManager.PlaySound(info, value, true);
                    }
                    else if (value <= 0 && volume > 0)
                    {
                        if (source)
                        {
                            source.Stop();
                            source = null;
                        }
                    }
                    else if (source != null)
                    {
                        source.volume = value * volumeScale;
                    }
                    volume = value;
                }
            }
        }
    }

    /// <summary>
    /// Only these material names have a sound. Other materials still count toward the total in
    /// Update.
    /// </summary>
    private static Dictionary<string, SoundEffect> MaterialMappings = new Dictionary<string, SoundEffect>()
    { { "RopeBridge", SoundEffect.GameplaySurfaceRopeBridge }
    , { "StoneBridge", SoundEffect.GameplaySurfaceStoneBridge }
    };

    protected float SpeedForMaxVolume = DefaultSpeedForMaxVolume;
    protected float DeadZone = DefaultDeadZone;
    public Dictionary<string, int> BaseContactCounts;
    private Rigidbody2D physics;
    private Dictionary<string, int> countedContacts = new Dictionary<string, int>();
    private List<ActiveSound> activeSounds = new List<ActiveSound>();

    /// <summary>
    /// The adjustment may be negative. It is kept per name and added to that name's base count.
    /// </summary>
    public void CountContact(string materialName, int adjustment)
    {
        int current;
        countedContacts.TryGetValue(materialName, out current);
        countedContacts[materialName] = current + adjustment;
    }

    private int GetContactCount(string materialName)
    {
        return BaseContactCounts.Get(materialName) + countedContacts.Get(materialName);
    }

    private int GetTotalContactCount()
    {
        int total = 0;
        if (BaseContactCounts != null)
        {
            foreach (var count in BaseContactCounts.Values)
            {
                total += count;
            }
        }

        foreach (var count in countedContacts.Values)
        {
            total += count;
        }
        return total;
    }

    protected virtual bool GetSoundEffect(string materialName, out SoundEffect effect)
    {
        return MaterialMappings.TryGetValue(materialName, out effect);
    }

    protected virtual void Start()
    {
        physics = GetComponent<Rigidbody2D>();
    }

    /// <summary>
    /// Setting each volume to zero stops any playing source before the object goes away.
    /// </summary>
    void OnDestroy()
    {
        foreach (var active in activeSounds)
        {
            active.Volume = 0;
        }
    }

    private ActiveSound GetActiveSound(string materialName)
    {
        foreach (var active in activeSounds)
        {
            if (active.MaterialName == materialName)
            {
                return active;
            }
        }
        return null;
    }

    /// <summary>
    /// An existing entry is updated, even to zero. A new entry is made only for a positive volume
    /// on a mapped material, so silent or unmapped materials leave no entry.
    /// </summary>
    private void SetMaterialVolume(string materialName, float volume)
    {
        var active = GetActiveSound(materialName);
        if (active != null)
        {
            active.Volume = volume;
            return;
        }

        SoundEffect effect;
        if (volume > 0 && GetSoundEffect(materialName, out effect))
        {
            active = new ActiveSound(materialName, effect);
            active.Volume = volume;
            activeSounds.Add(active);
        }
    }

    protected virtual void Update()
    {
        // With the default dead zone of 2 and full-volume speed of 25, a horizontal speed of 14.5
        // gives (14.5 − 2) / 25 = 0.5. Speeds of 2 or less clamp to 0, and speeds of 27 or more
        // clamp to 1.
        float overallVolume = Mathf.Clamp01((Mathf.Abs(physics.velocity.x) - DeadZone) / SpeedForMaxVolume);
        if (overallVolume == 0)
        {
            foreach (var active in activeSounds)
            {
                active.Volume = 0;
            }
        }
        else
        {
            // Sounds whose material has no contacts left are silenced first, because the loops
            // below only visit materials that appear in the dictionaries.
            foreach (var active in activeSounds)
            {
                if (GetContactCount(active.MaterialName) == 0)
                {
                    active.Volume = 0;
                }
            }

            float total = GetTotalContactCount();
            if (total > 0)
            {
                if (BaseContactCounts != null)
                {
                    foreach (var material in BaseContactCounts.Keys)
                    {
                        // Each material gets its share of the contacts. With 3 RopeBridge
                        // contacts, 1 StoneBridge contact and an overall volume of 0.5, they get
                        // 0.375 and 0.125. Contacts with unmapped materials raise the total and so
                        // lower these shares.
                        SetMaterialVolume(material, overallVolume * GetContactCount(material) / total);
                    }
                }

                foreach (var material in countedContacts.Keys)
                {
                    SetMaterialVolume(material, overallVolume * GetContactCount(material) / total);
                }
            }
        }

        // Stepping i back after RemoveAt keeps the next entry from being skipped.
        for (int i = 0; i < activeSounds.Count; i++)
        {
            var active = activeSounds[i];
            if (active.Volume == 0)
            {
                activeSounds.RemoveAt(i);
                i--;
            }
        }
    }
}
