using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One part in a stack linked through PartsAbove and PartsBelow. A hard enough hit destroys it, and
/// a lighter hit on a dismantleable part frees it and everything above it.
/// </summary>
public class BreakablePart : MonoBehaviour 
{
    public enum BreakablePartSoundEffect
    {
        NoSound,
        CampfireBreak,
        HayBaleBreak,
        LogBreak,
        ScarecrowBreak,
        SnowmanBreak,
        BarrelBreak,
}

    public const string ExplodedNotification = "BreakablePartExploded";

    public const string BySledKey = "bySled";

    /// <summary>
    /// This part can detach all parts above it.
    /// </summary>
    public bool Dismantleable;

    /// <summary>
    /// This part has detached from its parts.
    /// </summary>
    protected bool detached;

    /// <summary>
    /// This part can break above a certain amount.
    /// </summary>
    public bool Breakable;

    /// <summary>
    /// The force applied that breaks the part.
    /// </summary>
    public float BreakForce;

    /// <summary>
    /// The particles to emit on break.
    /// </summary>
    public GameObject BreakParticles;

    /// <summary>
    /// The joints attached to this part.
    /// </summary>
    protected Joint2D[] partJoints;

    /// <summary>
    /// The collider used by this part (may be null).
    /// </summary>
    protected Collider2D partCollider;

    /// <summary>
    /// The root part that this part belongs to.
    /// </summary>
    [HideInInspector]
    public RootPart Root;

	public BreakablePartSoundEffect BreakSound;

    /// <summary>
    /// The parts immediately above this part.
    /// </summary>
    public List<BreakablePart> PartsAbove = 
        new List<BreakablePart>();

    /// <summary>
    /// The parts immediately below this part.  Assigned 
    /// when the game starts.
    /// </summary>
    [HideInInspector]
    public List<BreakablePart> PartsBelow =
        new List<BreakablePart>();

    #region MonoBehavior overrides

    private void Awake()
    {
        // Fill out the below list with the inverse of the above one.
        foreach (BreakablePart part in PartsAbove)
        {
            part.PartsBelow.Add(this);
        }

        partJoints = GetComponents<Joint2D>();
        // The collider may come from a child. Detach skips it when there is none.
        partCollider = GetComponentInChildren<Collider2D>();
    }

    protected virtual void OnTriggerEnter2D(Collider2D collider)
    {
        // Ignores triggers, colliders without a rigidbody and layer 9. It uses the other body's
        // own speed, not the relative speed.
        if (!collider.isTrigger && collider.attachedRigidbody != null
             && collider.gameObject.layer != 9)
        {
            Hit(collider.attachedRigidbody.velocity.magnitude, 
                collider.gameObject.layer == 8);
        }
    }

    protected virtual void OnCollisionEnter2D(Collision2D collision)
    {
        Hit(collision.relativeVelocity.magnitude,
            collision.gameObject.layer == 8);
    }

    #endregion

    protected virtual void Hit(float velocity, bool bySled)
    {
        // If the velocity exceeds the break force, break the part.
        if (Breakable && velocity > BreakForce)
        {
            Explode(bySled);
        }
        else if (Dismantleable && !detached)
        {
            Detach(bySled);
        }
    }

    public virtual void Explode(bool bySled)
    {
        // Do the work of detatching the parts above and below.
        for (int i = PartsAbove.Count - 1; i >= 0; --i)
        {
            PartsAbove[i].Detach(bySled);
        }
        // Clearing also drops any links that the detaches did not remove.
        PartsAbove.Clear();
        for (int i = PartsBelow.Count - 1; i >= 0; --i)
        {
            PartsBelow[i].PartsAbove.Remove(this);
        }
        PartsBelow.Clear();

        // Instantiate the break particles.
        if (BreakParticles != null)
        {
            GameObject particle = BreakParticles;
            // BreakParticles is cleared first so a second Explode before destruction spawns no
            // second effect.
            BreakParticles = null;
            GameObject particlePart = 
                PrefabPool.GetFromCache(particle) as GameObject;
            ParticleSystem[] particles = particlePart.
                GetComponentsInChildren<ParticleSystem>();
            particlePart.transform.position = transform.position;
            particlePart.transform.rotation = transform.rotation;
            
            // This is a workaround for a Unity bug where the particles won't show.
            // The particle system needs to simulate at least once to become visible,
            // even if it's instantaneous.
            foreach (ParticleSystem ps in particles)
            {
                ps.Simulate(0.005f);
                ps.Play();
            }
        }

        // Inform the root that the part exploded if we have a root.
        if (Root)
        {
            Root.PartExploded(this);
        }

        // Notify observers that the part exploded.
        Rebar.Util.NotificationCenter.DefaultCenter.
            PostNotification(
            ExplodedNotification,
            this,
            new Dictionary<string, object>() {
                { BySledKey, bySled }
            });

		if (BreakSound != BreakablePartSoundEffect.NoSound)
		{
			SoundEffect effect;
			switch (BreakSound)
			{
			case BreakablePartSoundEffect.CampfireBreak:
				effect = SoundEffect.GameplayCampfireHit;
				break;
			case BreakablePartSoundEffect.HayBaleBreak:
				effect = SoundEffect.GameplayHaybaleHit;
				break;
			case BreakablePartSoundEffect.BarrelBreak:
				effect = SoundEffect.GameplayBarrelHit;
				break;
			case BreakablePartSoundEffect.ScarecrowBreak:
				effect = SoundEffect.GameplayScarecrowPartBreak;
				break;
			// The default also covers SnowmanBreak and LogBreak.
			default: 
				effect = SoundEffect.GameplaySnowmanPartBreak;
				break;
			}
			SoundManager.PlaySound(effect);
        }

        // Destruction happens at the end of the frame, after the root and observers have been
        // told.
        Destroy(gameObject);
    }

    public virtual void Detach(bool bySled)
    {
        // Mark this as detached.
        detached = true;

        // Makes the loose part collide physically instead of only acting as a trigger.
        if (partCollider != null) partCollider.isTrigger = false;

        // Do the work of detatching the parts above and below.
        for (int i = PartsAbove.Count - 1; i >= 0; --i)
        {
            PartsAbove[i].Detach(bySled);
        }
        PartsAbove.Clear();
        for (int i = PartsBelow.Count - 1; i >= 0; --i)
        {
            PartsBelow[i].PartsAbove.Remove(this);
        }
        PartsBelow.Clear();

        // Destroy the joints attached to this part.
        if (partJoints != null)
        {
            // Destroying the joints frees the part. Setting the array to null makes a later Detach
            // skip this step.
            for (int i = partJoints.Length - 1; i >= 0; --i)
            {
                Destroy(partJoints[i]);
            }
            partJoints = null;
        }

        // Inform the root.
        if(Root)
        { 
            Root.PartDetached(this);
        }
    }
}
