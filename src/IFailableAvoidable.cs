/// <summary>
/// A part that Avoidable asks whether the player failed to avoid it.
/// </summary>
public interface IFailableAvoidable
{
	bool FailedToAvoid { get; }
}
