using UnityEngine;
using UnityEngine.Audio;

public class InitializeSounds : MonoBehaviour
{
    public AudioMixer Mixer;

    /// <summary>
    /// Passes the assigned mixer to SoundManager.
    /// </summary>
    private void DoInitialization()
    {
        SoundManager.Initialize(Mixer);
    }
}
