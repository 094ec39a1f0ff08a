/// <summary>
/// The base of a snowman; the first of its parts to explode destroys the snowman
/// (ChallengeVariableController counts it).
/// </summary>
public class SnowmanRootPart : RootPart
{
    public const string SnowmanDestroyedNotification = "SnowmanRootPartSnowmanDestroyedNotification";

    protected override string ExplodedNotification { get { return SnowmanDestroyedNotification; } }
}
