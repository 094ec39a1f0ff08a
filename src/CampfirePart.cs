/*
 * Breaks like a BreakablePart and, when the sled caused the break, also posts the same boost
 * notification a Booster does, using this part's VelocityScale.
 */
using UnityEngine;
using Rebar.Util;
using System.Collections.Generic;

public class CampfirePart : BreakablePart 
{
    [Range(1, 2)]
    public float VelocityScale = 1.2f;

    public override void Explode(bool bySled)
    {
        base.Explode(bySled);
        if (bySled)
        {
            Dictionary<string, object> userInfo = new Dictionary<string, object>();
            userInfo.Add(Booster.BoostAmountKey, VelocityScale);

            NotificationCenter.DefaultCenter.PostNotification(
                Booster.BoostNotification,
                this,
                userInfo);
        }
    }
}
