/// <summary>
/// A ball of a snowman. Its head, pushed along by the sled, reports how far it was carried.
/// </summary>
public class SnowmanPart : ChallengePart
{
    public const string SnowmanHeadCarriedNotification = "SnowmanHeadCarriedNotification";
    public const string SnowmanPartExplodeNotification = "SnowmanPartExplodeNotification";

    protected override string HeadCarriedNotification { get { return SnowmanHeadCarriedNotification; } }

    protected override string PartExplodeNotification { get { return SnowmanPartExplodeNotification; } }
}
