/*
 * Posts LogPileBustedNotification only when the detached part equals root; detaching any other
 * part posts nothing.
 */
using Rebar.Util;

public class LogRootPart : RootPart
{
    public const string LogPileBustedNotification = "LogRootPartLogPileBustedNotification";

    public override void PartDetached(BreakablePart part)
    {
        if (part.Equals(root))
        {
            NotificationCenter.DefaultCenter.PostNotification(LogPileBustedNotification, this);
        }
    }
}
