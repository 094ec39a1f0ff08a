/// <summary>
/// Built-in haptic effects by their TouchSense number.
/// </summary>
public enum VibrationEffect
{
	Silent = 0,
}

/// <summary>
/// Plays haptic effects through TouchSense while the player's preference allows vibration.
/// </summary>
public static class VibrationManager
{
	private static bool vibrationDisabled;

	public static void SetVibrationEnabled(SaveGame saveGame)
	{
		vibrationDisabled = saveGame.PreferencesData.VibrationDisabled;
		if (vibrationDisabled)
		{
			TouchSense.instance.stopPlayingBuiltinEffect();
		}
	}

	public static void PlayBuiltinEffect(VibrationEffect effect)
	{
		PlayBuiltinEffect((int)effect);
	}

	public static void PlayBuiltinEffect(int effect)
	{
		if (!vibrationDisabled)
		{
			TouchSense.instance.playBuiltinEffect(effect);
		}
	}
}
