/*
 * Lets a scene object play a SoundEffect chosen by its enum name, either the configured
 * DefaultSoundName or a name passed in.
 */
using UnityEngine;
using System;

public class SoundPlayer : MonoBehaviour {
    public string DefaultSoundName;
    
    public void Play() {
        Play(DefaultSoundName);
    }

    public void Play(string soundName)
    {
        SoundEffect soundEffect;
        try {
            // An unknown name is logged and ignored instead of throwing.
            soundEffect = (SoundEffect)Enum.Parse(typeof(SoundEffect), soundName);
        } catch (Exception) {
            Debug.LogError(soundName + " is not a valid sound name!");
            return;
        }
        SoundManager.PlaySound(soundEffect);
    }
}
