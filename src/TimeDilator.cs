using UnityEngine;

/// <summary>
/// The game's time scale. Pausing interrupts it (time stops) and resuming brings back the scale
/// it had; a reset returns to normal speed.
/// </summary>
public static class TimeDilator
{
	private static float scale = 1;

	public static void InterruptQueue()
	{
		if (Time.timeScale > 0)
		{
			scale = Time.timeScale;
		}
		Time.timeScale = 0;
	}

	public static void ResumeQueue()
	{
		Time.timeScale = scale;
	}

	public static void ResetTime()
	{
		scale = 1;
		Time.timeScale = 1;
	}
}
