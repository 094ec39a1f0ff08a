using UnityEngine;
using Rebar.Util;

[RequireComponent(typeof(Collider2D))]
public class BossCollectible : MonoBehaviour 
{
    public const string CollectedNotification = "BossCollectibleCollectedNotification";

    public DeactivatableDecoration Root;

    private bool collected;

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (!collected && collider.gameObject.layer == 8)
        {
            // The flag is set first so that a repeated trigger cannot count this collectible
            // twice.
            collected = true;
            NotificationCenter.DefaultCenter.PostNotification(CollectedNotification, this);

            // If we destry even the root, and we collect them in quick
            // succession, then the collection count sometimes only 
            // increments by one every time.
            Root.Disabled = true;
        }
    }
}
