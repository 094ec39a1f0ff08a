/// <summary>
/// Swipe directions reported by ContinuousSwipe.
/// </summary>
public class Swipe
{
	public enum SwipeDirection
	{
		none,
		left,
		right,
		up,
		down
	}
}
