// Stand-in for the Immersion TouchSense haptics plug-in. There is no vibration motor here: it keeps the
// enabled switch and records the built-in effects asked for while enabled.
using System.Collections.Generic;

public class TouchSense
{
	public static readonly TouchSense instance = new TouchSense();

	public bool hapticsEnabled { get; set; }

	/// <summary>Built-in effect numbers played, in order.</summary>
	public readonly List<int> PlayedEffects = new List<int>();

	public void playBuiltinEffect(int effectId)
	{
		if (!hapticsEnabled)
			return;
		PlayedEffects.Add(effectId);
	}

	public void stopPlayingBuiltinEffect()
	{
	}
}
