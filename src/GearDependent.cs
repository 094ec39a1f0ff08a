/*
 * Calls GearUpdated on gear-change and save-game-loaded notifications from any sender; a subclass
 * that overrides Awake must call the base to register.
 */
using Rebar.Util;
using UnityEngine;

public abstract class GearDependent : MonoBehaviour
{
    protected abstract void GearUpdated(Notification note);

    protected virtual void Awake()
    {
        NotificationCenter.DefaultCenter.AddObserver(GearUpdated, "GearChangedNotification");
        NotificationCenter.DefaultCenter.AddObserver(GearUpdated, "GameSceneControllerSaveGameLoaded");
    }

    void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }
}
