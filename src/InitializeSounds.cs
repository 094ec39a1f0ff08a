using UnityEngine;
using UnityEngine.Audio;

public class InitializeSounds : MonoBehaviour
{
    public AudioMixer Mixer;

    /// <summary>
    /// Passes the assigned mixer to SoundManager.
    /// </summary>
    // Unity calls Awake when the first scene loads; that is when the start-up steps run.
    void Awake() { DoInitialization(); }

    private void DoInitialization()
    {
        SoundManager.Initialize(Mixer);
    }
}
