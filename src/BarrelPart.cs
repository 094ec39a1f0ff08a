/*
 * Adds a barrel-specific notification on top of the standard break behaviour of BreakablePart.
 */
using UnityEngine;

public class BarrelPart : BreakablePart 
{
	#region Constants
	
    public const string BarrelPartExplodeNotification = "BarrelPartExplodeNotification";

    #endregion

    #region Public Methods

    public override void Explode(bool bySled)
    {
		base.Explode(bySled);

        // Posted after the base explosion has already detached neighbours and posted the generic
        // exploded notification.
        Rebar.Util.NotificationCenter.DefaultCenter.PostNotification(BarrelPartExplodeNotification, this);
    }

    #endregion
}
