/// <summary>
/// A part of a scarecrow. Its head, pushed along by the sled, reports how far it was carried.
/// </summary>
public class ScarecrowPart : ChallengePart
{
    public const string ScarecrowHeadCarriedNotification = "ScarecrowHeadCarriedNotification";
    public const string ScarecrowPartExplodeNotification = "ScarecrowPartExplodeNotification";

    protected override string HeadCarriedNotification { get { return ScarecrowHeadCarriedNotification; } }

    protected override string PartExplodeNotification { get { return ScarecrowPartExplodeNotification; } }
}
