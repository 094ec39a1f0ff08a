/*
 * Base for breakable parts whose top part, the head, reports how far it moved while touching the
 * sled. Collisions with layer 8 are counted in and out, and when the count returns to zero the
 * distance since the first contact is posted under the subclass's notification name. Explosions
 * also post the subclass's explode notification.
 */
using UnityEngine;
using Rebar.Util;
using System.Collections.Generic;

public abstract class ChallengePart : BreakablePart
{
    public const string HeadCarryDistanceKey = "ChallengePartHeadCarryDistanceKey";

    private bool isHead;
    private int SledContactPoints;
    private Vector3 SledCarryStartPosition;

    protected abstract string HeadCarriedNotification { get; }
    protected abstract string PartExplodeNotification { get; }

    private void Start()
    {
        // Computed once in Start, so a part that later loses its parts above through Detach or
        // Explode never becomes the head.
        isHead = PartsAbove.Count == 0;
    }

    protected override void OnCollisionEnter2D(Collision2D collision)
    {
        base.OnCollisionEnter2D(collision);

        if (isHead && collision.gameObject.layer == 8)
        {
            // The start position is recorded only on the first of overlapping contacts, so several
            // simultaneous sled collisions measure one carry.
            if (SledContactPoints == 0)
            {
                SledCarryStartPosition = transform.position;
            }
            SledContactPoints++;
        }
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        if (isHead && collision.gameObject.layer == 8)
        {
            SledContactPoints--;

            if (SledContactPoints == 0)
            {
                // This is straight-line displacement, not path length: carried 5 units right and
                // then 5 back gives 0.
                float distance = 
                    (transform.position - SledCarryStartPosition).magnitude;

                Dictionary<string, object> note = new Dictionary<string, object>()
                {
                    { HeadCarryDistanceKey, distance }
                };

                NotificationCenter.DefaultCenter.PostNotification(
                    HeadCarriedNotification,
                    this,
                    note);
            }
        }
    }

    public override void Explode(bool bySled)
    {
        // The base destroys the gameObject, but Destroy is deferred, so the notification below is
        // still posted with this part as sender.
        base.Explode(bySled);

        NotificationCenter.DefaultCenter.PostNotification(
            PartExplodeNotification,
            this);
    }
}
