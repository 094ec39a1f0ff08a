using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;
using System;
using Rebar.Util;

/// <summary>
/// Sound effect categories. These names correspond to AudioMixerGroup names in the music mixer.
/// </summary>
public enum SoundCategory
{
    /// <summary>
    /// Member names must match the mixer group names exactly, and with "Volume" appended they name
    /// the exposed mixer parameters, so renaming a member breaks both its group lookup and its
    /// volume control.
    /// </summary>
    Music,
    UI,
    Game,
    Environment,
    Rider,
    Weather,
    SledSurface,
    Engine
}

/// <summary>
/// Manages sounds in the game.
/// </summary>
public class SoundManager {

    /// <summary>
    /// Set only by Initialize, which must run before FindGroup, ResetVolume, SetSnapshot or any
    /// PlaySound call.
    /// </summary>
    private static AudioMixer Mixer;

    private static Dictionary<SoundCategory, AudioMixerGroup> Groups = new Dictionary<SoundCategory, AudioMixerGroup>();
	/// <summary>
	/// Holds only sources the manager may hand out again; GetAudioSource takes a source out while a
	/// caller holds it and ReturnAudioSource puts it back.
	/// </summary>
	private static List<AudioSource> createdSources = new List<AudioSource>();
    
    private static bool volumeNeedsReset = false;
    private static bool soundsDisabled = false;
	private static int createdCounter = 0;

    /// <summary>
    /// Initializes the sound manager
    /// </summary>
    /// <param name="mixer">Mixer.</param>
    public static void Initialize(AudioMixer mixer) {
        Mixer = mixer;

        // Find all the groups in the mixer
        foreach (SoundCategory category in Enum.GetValues(typeof(SoundCategory)))
        {
            Groups[category] = FindGroup(category);
        }

        // Volumes are not applied here but on the next source request, in
        // FindAvailableSourceOrCreateNew.
        volumeNeedsReset = true;
    }

    /// <summary>
    /// Finds the audio mixer group for the given category.
    /// </summary>
    /// <returns>The group, or null if not found</returns>
    /// <param name="category">Category</param>
    public static AudioMixerGroup FindGroup(SoundCategory category)
    {
        var name = category.ToString();
        var groups = Mixer.FindMatchingGroups(name);

        foreach (var group in groups)
        {
            // NOTE: This can be an exact match or partial match, so make sure to check for exact
            if (group.name == name)
            {
                return group;
            }
        }

        Debug.LogError("No group for category named " + category + "; volume control for this category will not work.");
        return null;
    }

    /// <summary>
    /// Configures the audio source with all the values for effect, and a new clip from the loader.
    /// </summary>
    /// <param name="source">Source.</param>
    /// <param name="info">Effect info.</param>
    public static void ConfigureAudioSource(AudioSource source, SoundOverrideManager.SoundEffectInfo info)
    {
        // This looks the group up again instead of reading the Groups cache, so a missing group
        // logs an error on every call.
        source.outputAudioMixerGroup = FindGroup(info.Category);
        source.clip = SoundLoader.LoadSound(info);

        var volume = info.Volume;
        if (info.Placeholder && !GameplayConfigurationConstants.Instance.PlayPlaceholderSounds)
        {
            // Placeholders are silenced with zero volume rather than skipped, so the source still
            // receives its clip.
            volume *= 0.0f;
        }
        source.volume = volume;

        var dropoffInfo = info.DropoffInfo;
        if (dropoffInfo != null)
        {
            source.spatialBlend = dropoffInfo.SpatialBlend;
            source.rolloffMode = dropoffInfo.RolloffMode;
            source.minDistance = dropoffInfo.MinDistance;
            source.maxDistance = dropoffInfo.MaxDistance;
        }
        else
        {
            // Without dropoff info the source is fully 2D; rolloff and distances keep whatever
            // values they already had.
            source.spatialBlend = 0.0f;
        }
    }
    
    /// <summary>
    /// Configures the audio mixer for disabled sounds if the save preferences specify it.
    /// </summary>
    /// <param name="saveGame">Save game.</param>
    public static void SetSoundsEnabled(SaveGame saveGame)
    {
        var disabled = saveGame.PreferencesData.SoundsDisabled;
        // Volumes are reapplied only when the preference actually changes.
        if (soundsDisabled != disabled)
        {
            soundsDisabled = disabled;
            ResetVolume();
        }
    }
    
    public static void ResetVolume()
    {
        // Disabling takes 80 dB off the master level, e.g. 0 becomes -80, the mixer floor, while
        // the configured level is kept for re-enabling.
        Mixer.SetFloat("SFXVolume", GameplayConfigurationConstants.Instance.MasterVolume - (soundsDisabled ? 80 : 0));

        foreach (SoundCategory category in Enum.GetValues(typeof(SoundCategory)))
        {
            // This writes parameters such as "MusicVolume" and "UIVolume"; a category missing from
            // CategoryVolumes gets 1.
            Mixer.SetFloat(category + "Volume", GameplayConfigurationConstants.Instance.CategoryVolumes.Get(category, 1f));
        }

        volumeNeedsReset = false;
    }

    #region Playing sounds

    /// <summary>
    /// Plays a sound in a game world specified by an audio clip.
    /// </summary>
    /// <param name="clip">Audio clip.</param>
    /// <param name="category">Sound effect category.</param>
    /// <param name="volume">Volume.</param>
    /// <param name="loop">Whether to loop.</param>
    /// <param name="dropoffInfo">Dropoff distance information.</param>
    /// <param name="position">World position</param>
    public static AudioSource PlaySound(AudioClip clip, SoundCategory category, float volume = 1, bool loop = false, SoundOverrideManager.DropoffInfo dropoffInfo = null, Vector2 position = new Vector2())
    {
        AudioSource source = FindAvailableSourceOrCreateNew(category);
        source.clip = clip;
        source.volume = volume;
        source.loop = loop;
        
        if (dropoffInfo != null) {
            source.spatialBlend = dropoffInfo.SpatialBlend;
            source.rolloffMode = dropoffInfo.RolloffMode;
            source.minDistance = dropoffInfo.MinDistance;
            source.maxDistance = dropoffInfo.MaxDistance;
            
            Vector3 pos = position;
            pos.z = -100; // move slightly toward camera so distance intuitively makes sense
            source.transform.position = pos;
        } else {
            // A reused source is reset here so it cannot keep the world position or 3D blend from
            // an earlier sound.
            source.transform.position = Vector3.zero;
            source.spatialBlend = 0.0f;
        }
        source.Play();

        return source;
    }

    /// <summary>
    /// Plays the sound effect specified by the given information.
    /// </summary>
    /// <param name="info">Information about the sound effect.</param>
    /// <param name="volume">Volume, which is multiplied by the volume set in the sound effect info.</param>
    /// <param name="loop">Whether to loop.</param>
    /// <param name="position">World position.</param>
    public static AudioSource PlaySound(SoundOverrideManager.SoundEffectInfo info, float volume = 1, bool loop = false, Vector2 position = new Vector2())
    {
        // Multiply the import volume by the additional volume
        if (info.Placeholder && !GameplayConfigurationConstants.Instance.PlayPlaceholderSounds)
        {
            // The placeholder still plays silently, so callers still get a playing source they can
            // stop or loop.
            volume *= 0.0f;
        }
        else
        {
            volume *= info.Volume;
        }
        return PlaySound(SoundLoader.LoadSound(info), info.Category, volume, loop, info.DropoffInfo, position);
    }

    /// <summary>
    /// Plays the specified sound effect by name (sound name must already be registered in SoundManager's mappings)at the desired volume
    /// </summary>
    /// <param name="effect">Sound effect.</param>
    /// <param name="volume">Volume.</param>
    /// <param name="loop">Whether to loop.</param>
    /// <param name="position">World position.</param>
    public static AudioSource PlaySound(SoundEffect effect, float volume = 1, bool loop = false, Vector2 position = new Vector2()) {
        var info = SoundOverrideManager.GetSoundEffectInfo(effect);
        return PlaySound(info, volume, loop, position);
    }

    #endregion

    #region Manually managing source
    /// <summary>
    /// Gets the audio source for the given category. The source must be returned by calling ReturnAudioSource(AudioSource).
    /// </summary>
    /// <returns>The audio source.</returns>
    /// <param name="category">Category.</param>
    public static AudioSource GetAudioSource(SoundCategory category)
	{
		var result = FindAvailableSourceOrCreateNew(category);
		// A pooled source may carry settings from an earlier sound, so every property the caller
		// relies on is reset.
		result.clip = null;
		result.transform.position = Vector3.zero;
		result.volume = 1;
		result.loop = false;
        result.spatialBlend = 0.0f;
        // While out of the pool, this source is never handed to another caller.
        createdSources.Remove(result);

		return result;
	}

    /// <summary>
    /// Returns the source to the sound manager for re-use.
    /// </summary>
    /// <param name="source">Source.</param>
    public static void ReturnAudioSource(AudioSource source)
	{
		// A second return of the same source, or one the pool already holds, throws here.
		if (createdSources.Contains(source))
		{
			throw new ArgumentException("Can't return this source; already managed by sound manager");
		}

		// Stop the source if it's playing - the assumption is that other source properties will be reset when they're obtained again.
		if (source.isPlaying)
		{
			source.Stop();
		}
		else
		{
			// The availability check needs a source that is not playing and has time 0, so one
			// stopped part way through is rewound here.
			source.time = 0;
		}

		createdSources.Add(source);
	}

    #endregion

    #region Snapshots

    /// <summary>
    /// Sets the snapshot active in the audio mixer.
    /// </summary>
    /// <param name="snapshotName">Snapshot name. If empty, transitions to the "Normal" snapshot.</param>
    /// <param name="transitionTime">Transiton time.</param>
    public static void SetSnapshot(string snapshotName, float transitionTime = 0)
    {
        if (string.IsNullOrEmpty(snapshotName))
        {
            // Both null and empty fall back to "Normal", so the mixer must define a snapshot with
            // that name.
            snapshotName = "Normal";
        }

        var snapshot = Mixer.FindSnapshot(snapshotName);
        if (snapshot == null)
        {
            Debug.LogError("Snapshot not found: " + snapshotName);
        }
        else
        {
            snapshot.TransitionTo(transitionTime);
        }
    }

    #endregion

    /// <summary>
    /// Finds an available source or creates a new one. Sources are retrieved with GetAudioSource which must be followed by ReturnAudioSource.
    /// </summary>
    /// <returns>Available or new source.</returns>
    /// <param name="category">Category for the audio source.</param>
    private static AudioSource FindAvailableSourceOrCreateNew(SoundCategory category)
    {
        // The first source request after Initialize is where volumes are first applied.
        if (volumeNeedsReset)
        {
            ResetVolume();
        }

        // Return when source is available.
        foreach (AudioSource constantSource in createdSources)
		{
		    // A paused source is not playing but has time above 0, so it is never reused.
		    if (!constantSource.isPlaying && constantSource.time == 0)
		    {
		        // Pooled sources serve any category, so the group is set again each time one is
		        // reused.
		        constantSource.outputAudioMixerGroup = Groups[category];
		        return constantSource;
		    }
		}

		// Return new if no sources are available.
        var go = new GameObject("Audio player " + (createdCounter++), typeof(AudioSource));
        // Kept across scene loads so the static list never holds destroyed sources.
        GameObject.DontDestroyOnLoad(go);
		AudioSource test = go.GetComponent<AudioSource>();
		// Set only at creation; any dropoff info applied later overwrites it.
		test.minDistance = 10;
        test.outputAudioMixerGroup = Groups[category];

        createdSources.Add(test);
		return test;
	}
}
