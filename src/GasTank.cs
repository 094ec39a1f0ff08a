/*
 * Announces its lifecycle through the notification center: creation in Start, collection when a
 * layer 8 collider enters its trigger, and destruction in OnDestroy. Collection sends its 2D
 * position under PositionKey, plays a sound and destroys the object, so a collected tank posts
 * Collected and later Destroyed.
 */
using Rebar.Util;
using UnityEngine;
using System.Collections.Generic;

public class GasTank : MonoBehaviour
{
    public const string CollectedNotification = "GasTankCollected";
    public const string CreatedNotification = "GasTankCreatedNotification";
    public const string DestroyedNotification = "GasTankDestroyedNotification";
    
    public const string PositionKey = "location";

    void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject.layer == 8)
        {
            // Converting to Vector2 drops z.
            Vector2 pos = transform.position;
            NotificationCenter.DefaultCenter.PostNotification(CollectedNotification, this, new Dictionary<string, object>() { { PositionKey, pos } });
            SoundManager.PlaySound(SoundEffect.GameplayCollectGas);
            Destroy(gameObject);
        }
    }

    void Start()
    {
        NotificationCenter.DefaultCenter.PostNotification(CreatedNotification, this);
    }

    void OnDestroy()
    {
        NotificationCenter.DefaultCenter.PostNotification(DestroyedNotification, this);
    }
}
