/*
 * Loads AudioClips by name from a Resources Sounds folder, logging an error and returning null
 * when none is found.
 */
using UnityEngine;

public class SoundLoader
{
    public static AudioClip LoadSound(SoundOverrideManager.SoundEffectInfo info)
    {
        return LoadSound(info.Name);
    }

    public static AudioClip LoadSound(string name)
    {
        AudioClip clip = Resources.Load<AudioClip>("Sounds/" + name);
        if (clip == null)
        {
            Debug.LogError("Unable to find sound named " + name);
        }

        return clip;
    }
}
