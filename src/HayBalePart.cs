/*
 * Runs the base Explode, then posts HayBalePartExplodeNotification with this part as sender.
 */
using UnityEngine;
using Rebar.Util;

public class HayBalePart : BreakablePart
{
    public const string HayBalePartExplodeNotification = "HayBalePartExplodeNotification";

    public override void Explode(bool bySled)
    {
        base.Explode(bySled);

        NotificationCenter.DefaultCenter.PostNotification(HayBalePartExplodeNotification, this);
    }
}
