/// <summary>
/// The base of a scarecrow; the first of its parts to explode destroys the scarecrow
/// (ChallengeVariableController counts it).
/// </summary>
public class ScarecrowBase : RootPart
{
    public const string ScarecrowDestroyedNotification = "ScarecrowBaseScarecrowDestroyedNotification";

    protected override string ExplodedNotification { get { return ScarecrowDestroyedNotification; } }
}
