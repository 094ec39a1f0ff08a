/*
 * Switches the audio mixer snapshot while 2D colliders overlap this trigger. Overlaps are counted,
 * so the named snapshot holds until the last collider leaves and then the mixer returns to
 * "Normal".
 */
using UnityEngine;

#region Snapshot adjustment behaviors
/// <summary>
/// Transitions the audio snapshot to the specified snapshot name.
/// </summary>
public class TriggerSnapshotAdjuster : MonoBehaviour {
    public string SnapshotName;
    public float TransitionTime = 0.1f;

    private int triggerCount = 0;

    public int TriggerCount {
        get {
            return triggerCount;
        }
        set {
            if (triggerCount != value) {
                // Zero passes null, which SetSnapshot maps to "Normal"; any other change,
                // including 1 to 2, applies SnapshotName again. OnDestroy sets the count to zero
                // so a destroyed trigger restores the normal snapshot.
                if (value == 0) {
                    SoundManager.SetSnapshot(null, TransitionTime);
                } else {
                    SoundManager.SetSnapshot(SnapshotName, TransitionTime);
                }

                triggerCount = value;
            }
        }
    }

    private void OnDestroy() {
        TriggerCount = 0;
    }

    private void OnTriggerEnter2D(Collider2D collision) {
        TriggerCount += 1;
    }

    private void OnTriggerExit2D(Collider2D collision) {
        TriggerCount -= 1;
    }
}
#endregion // Snapshot adjustment behaviors

#region Bounds based control behaviors
public class WeatherSoundController : MonoBehaviour
{
}
#endregion // Bounds based control behaviors
