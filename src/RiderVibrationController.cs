/// <summary>
/// Whether the engine rumble is playing; set false when vibration is stopped on pause or shutdown.
/// </summary>
public static class RiderVibrationController
{
	public static bool PlayingEngineVibration;
}
