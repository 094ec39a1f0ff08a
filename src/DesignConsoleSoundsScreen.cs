using UnityEngine;
using Rebar.Util.DesignConsole;
using Rebar.Config;

/// <summary>
/// This is a screen for turning placeholder sounds on and off, 
/// and for changing the volume of sound effects in the game.
/// It should be ever present along with other DesignDesignConsoleTimeScreen
/// developer tools built into the final game.
/// </summary>
public class DesignConsoleSoundsScreen : DesignConsoleScreen {

	// The attenuation in decibels that halves the volume.
	private const float AttenuationAtHalf = -6.0f;
	
	// Volume below which we interpolate linearly instead of logarithmically.
	private const float MinLogarithmicVolume = 0.01f;
	
	// How silent does zero percent volume sound? How far do we need to set attenuation to get
	// the player to hear nothing?
	private const float MinVolumeAttenuation = -80.0f;
	
	// For speed, pre-evaluate this constant used in the conversion between decibels and gain.
	// Base = pow(2, -1 / AttenuationAtHalf)
	// Base = pow(2, 1 / 6.0f)
	// Base = pow(pow(2, 1), 1 / 6.0f)
	// Base = pow(2, 1/6.0f)
	private static readonly float Base = Mathf.Pow(2, -1.0f / AttenuationAtHalf);
	
	// Decibel value at which we need to do linear interpretation instead of gain calculation.
	// Again, speed.  This is the same as calling ConvertToDB(MinLogarithmicVolume).
	// This is the same as Mathf.Log(MinLogarithmicVolume, Base);
	private static readonly float MinLogarithmicValue = Mathf.Log(MinLogarithmicVolume, Base);
	
	public DesignConsoleSoundsScreen() : base("Sounds")
	{
		AddToggle("Play Placeholder Sounds", GameplayConfigurationConstants.Instance.PlayPlaceholderSounds,
			b => GameplayConfigurationConstants.Instance.PlayPlaceholderSounds = b);
		// The slider works in 0 to 1 while MasterVolume holds decibels, so values convert both
		// ways.
		AddSlider("Master Volume", 0, 1, 
			ConvertFromDB(GameplayConfigurationConstants.Instance.MasterVolume),
			f => {
				// Example: slider 0.5 stores -6 dB and 1 stores 0 dB, since Base is 2^(1/6) and
				// every -6 dB halves the gain.
				GameplayConfigurationConstants.Instance.MasterVolume = ConvertToDB(f);
                // The stored decibels take effect only once the sound manager resets its volume.
                SoundManager.ResetVolume();
            });
		// One slider per SoundCategory value, each reading and writing that category's decibel
		// entry.
		foreach (var thisCategory in (SoundCategory[])System.Enum.GetValues(typeof(SoundCategory)))
		{
			AddSlider(thisCategory + " Volume", 0, 1, 
				ConvertFromDB(
					GameplayConfigurationConstants.Instance.CategoryVolumes[thisCategory]),
				f => {
					GameplayConfigurationConstants.Instance.CategoryVolumes[thisCategory] = ConvertToDB(f);
					SoundManager.ResetVolume();
				}
			);
		}
	}
	
	/// <summary>
	/// Takes a 0 through 1 float and converts this into a decibel attenuation expected by the sound system.
	/// </summary>
	private float ConvertToDB(float volumeFrom0To1)
	{
		// Normalize the passed in number to not extend 0 or 1.
		volumeFrom0To1 = Mathf.Clamp01(volumeFrom0To1);
		
		// If we're below the cutoff for logarithmic interpolation, instead of doing a logarithmic calculation, do a linear interpolation towards a presumed silence at -80db.
		if (volumeFrom0To1 < MinLogarithmicVolume) {
			// Below 0.01 (about -39.9 dB) the log curve would never reach silence, so the value
			// runs linearly down to -80 dB. Example: 0.005 is halfway, about -59.9 dB, and 0 gives
			// exactly -80.
			return Mathf.Lerp(MinLogarithmicValue, MinVolumeAttenuation, Mathf.InverseLerp(MinLogarithmicVolume, 0, volumeFrom0To1));
		}
		
		// Otherwise, we are above the threshold where we can calculate logarithmically.
		return Mathf.Log(volumeFrom0To1, Base);
	}
	
	/// <summary>
	/// Takes a decibel attenuation expected by the sound system and converts this to a 0 through 1 float.
	/// </summary>
	private float ConvertFromDB(float volumeAsAttenuation)
	{	
		// If we're below the cutoff for linear interpolation, instead of doing the logarithmic calculation, do a linear interpolate towards 0 when the attenuation passed to us is towards -80dB.
		if (volumeAsAttenuation < MinLogarithmicValue)
		{
			// Inverse of the linear branch: about -59.9 dB gives 0.005, and -80 dB or lower gives
			// 0 because InverseLerp clamps.
			return Mathf.Lerp(0, MinLogarithmicVolume, Mathf.InverseLerp(MinVolumeAttenuation, MinLogarithmicValue, volumeAsAttenuation));
		}
		
		// Otherwise, we are above the threshold where we can interpolate logarithmically.
		return Mathf.Pow(Base, volumeAsAttenuation);
	}
}
