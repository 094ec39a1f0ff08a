/*
 * Console screen of toggles and integer sliders bound to sled settings on the shared gameplay
 * constants; each control starts from the current value and writes changes straight back.
 */
using Rebar.Util.DesignConsole;
using Rebar.Config;

public class DesignConsoleSledScreen : DesignConsoleScreen
{
	public DesignConsoleSledScreen() : base("Sled Properties")
	{	
		var consts = GameplayConfigurationConstants.Instance;
		AddToggle ("Controls Reversed", consts.ReversedControls, b => consts.ReversedControls = b);
        AddToggle("Spin Inversed In Air", consts.SpinInvertAir, b => consts.SpinInvertAir = b);
        AddToggle("Spin Inversed On Ground", consts.SpinInvertGround, b => consts.SpinInvertGround = b);
        // The torque is truncated to int for the slider's starting value.
        AddIntSlider("Crash Torque", 0, 2000, (int)consts.SledCrashTorque, f => consts.SledCrashTorque = f);
		AddIntSlider("Crash Max Spin", 0, 500, (int)consts.SledCrashMaxSpin, f => consts.SledCrashMaxSpin = f);
	}
}
