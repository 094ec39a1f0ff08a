/*
 * Plays rider sounds one at a time through a single AudioSource. A static singleton holds that
 * source, which is taken lazily from SoundManager's Rider category and then kept.
 */
using UnityEngine;

public class RiderSoundManager
{
    private static RiderSoundManager instance;

    public static RiderSoundManager Instance { get { return instance; } }

    private AudioSource source;
    private SoundEffect playingEffect;

    static RiderSoundManager()
    {
        instance = new RiderSoundManager();
    }

    public static void PlaySound(SoundEffect effect)
    {
        Instance.PlaySoundI(effect);
    }

    private AudioSource Source
    {
        get
        {
            if (source == null)
            {
                source = SoundManager.GetAudioSource(SoundCategory.Rider);
            }
            return source;
        }
    }

    public void PlaySoundI(SoundEffect effect)
    {
        // GetPriority returns 0 for every effect, so any request is dropped while the source is
        // still playing.
        if (Source.isPlaying && GetPriority(playingEffect) >= GetPriority(effect))
        {
            return;
        }
        var info = SoundOverrideManager.GetSoundEffectInfo(effect);
        AudioClip clip = SoundLoader.LoadSound(info);
        // A null clip, or a placeholder the configuration does not allow, plays nothing and leaves
        // playingEffect unchanged.
        if (clip != null)
        {
            if (!info.Placeholder || GameplayConfigurationConstants.Instance.PlayPlaceholderSounds)
            {
                Source.clip = clip;
                playingEffect = effect;
                Source.Play();
            }
        }
    }

    private int GetPriority(SoundEffect effect)
    {
        return 0;
    }
}
