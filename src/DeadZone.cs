/*
 * Posts EnteredDeadZoneNotification with this component as sender whenever a collider on layer 8
 * enters its trigger; ZoneType travels with the sender.
 */
using UnityEngine;
using Rebar.Util;

public class DeadZone : MonoBehaviour
{
    public enum DeathType
    {
        Pit, Wet, Fiery
    }

    public const string EnteredDeadZoneNotification = "DeadZoneEnteredDeadZoneNotification";

    public DeathType ZoneType;

    void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject.layer == 8)
        {
            NotificationCenter.DefaultCenter.PostNotification(EnteredDeadZoneNotification, this);
        }
    }
}
