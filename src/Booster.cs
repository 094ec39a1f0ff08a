/*
 * Gives the sled a speed boost when it enters this trigger. It posts BoostNotification with
 * VelocityScale under BoostAmountKey, destroys itself, and can play a sound and spawn a particle
 * effect in its place.
 */
using UnityEngine;
using Rebar.Util;
using System.Collections.Generic;

public class Booster : MonoBehaviour 
{
    public enum BoostSoundEffect
    {
        NoSound,
        BarnSound,
    }

    public const string BoostNotification = "BoosterBoostNotification";

    public const string BoostAmountKey = "BoosterBoostAmountKey";

    [Range(1, 2)]
    public float VelocityScale = 1.2f;

    public BoostSoundEffect BoostSound;

    public GameObject BoostParticle;

    private void OnTriggerEnter2D(Collider2D collider)
    {
        // Only layer 8 starts a boost, the same layer BreakablePart treats as the sled.
        if (collider.gameObject.layer == 8)
        {
            Dictionary<string, object> userInfo = new Dictionary<string, object>();
            userInfo.Add(BoostAmountKey, VelocityScale);

            NotificationCenter.DefaultCenter.PostNotification(
                BoostNotification,
                this,
                userInfo);

            // Destroy is deferred to the end of the frame, so the transform is still valid for
            // placing the particle below.
            Destroy(gameObject);

            if (BoostSound != BoostSoundEffect.NoSound)
            {
				SoundEffect effect;
                switch (BoostSound)
                {
					case BoostSoundEffect.BarnSound:
					default:
					effect = SoundEffect.GameplayBarn;
					break;
                }
                
				SoundManager.PlaySound(effect);

                // The particle is only spawned when a sound is also configured, because this block
                // sits inside the sound check.
                if (BoostParticle)
                {
                    GameObject particle = 
                        Instantiate(BoostParticle) as GameObject;
                    // The particle is parented to this object's parent, so it outlives this
                    // booster's destruction.
                    particle.transform.parent = transform.parent;
                    particle.transform.position = transform.position;
                    particle.transform.rotation = transform.rotation;
                }
            }
        }
    }
}
