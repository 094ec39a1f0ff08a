/*
 * Console screen with a single 0-to-2 slider that writes SnowMultiplier in place through a ref
 * callback.
 */
using Rebar.Util.DesignConsole;
using Rebar.Config;

public class DesignConsolePerformanceScreen : DesignConsoleScreen
{
	public DesignConsolePerformanceScreen() : base("Performance")
	{	
		AddSlider ("Snow multiplier", 0, 2, 
			(DesignConsoleSliderControl.FloatReferenceCallback f) => f(ref GameplayConfigurationConstants.Instance.SnowMultiplier));
	}
}
