/*
 * Developer screen with controls for Unity's time scale, the local-time switch and a day offset.
 * On every GUI pass it prints readings from the Rebar time utilities, Unity's Time, DateTime.Now
 * and GameTime.Now. The controls write straight into Time.timeScale and the gameplay constants,
 * and the readouts are rebuilt on each OnGUI call, so they show current values.
 */
using UnityEngine;
using Rebar.Util.DesignConsole;
using Rebar.Util;
using Rebar.Config;

/// <summary>
/// This is a developer view of the time utilities on a development device.
/// It should be ever present along with other DesignDesignConsoleTimeScreen
/// developer tools built into the final game.
/// </summary>
public class DesignConsoleTimeScreen : DesignConsoleScreen {

	public DesignConsoleTimeScreen() : base("Time")
    {
		// A scale of 0 freezes scaled time, while Time.unscaledTime and realtimeSinceStartup keep
		// running.
		AddSlider("Time Scale", 0, 1, () => Time.timeScale, (v) => Time.timeScale = v);
		AddToggle("Use Local Device Time", GameplayConfigurationConstants.Instance.UseLocalTime, 
			(value) => GameplayConfigurationConstants.Instance.UseLocalTime = value);
		// The offset ranges from -3 to 30 days, and the slider value is cast back to int.
		AddIntSlider ("Day Offset", -3, 30, GameplayConfigurationConstants.Instance.LocalTimeDayOffset, 
			(value) => GameplayConfigurationConstants.Instance.LocalTimeDayOffset = (int)value);
	}
	
	private GameplayConfigurationConstants Consts {
		get {return GameplayConfigurationConstants.Instance;}
	}
	
	/// <summary>
	/// Prints the value followed by its DateTimeKind, so local, UTC and unspecified times can be
	/// told apart.
	/// </summary>
	private void ShowDateTime(string label, System.DateTime dateTime) {
		DesignConsoleTextControl.DisplayOnce(string.Format("  {0}: {1} {2}", label, dateTime, dateTime.Kind));		
	}
	
	public override void OnGUI(DesignConsoleDisplayer displayer)
	{
		// The base controls are drawn before the text readouts.
		base.OnGUI(displayer);
		DesignConsoleTextControl.DisplayOnce("<b>Rebar Time Util</b>");
		DesignConsoleTextControl.DisplayOnce("  App Running Time: " + TimeUtil.AppRunningTime);
		ShowDateTime("Best Guess Current Date/Time", TimeUtil.BestGuessCurrentDateTime);
		DesignConsoleTextControl.DisplayOnce("  Boot Time: " + TimeUtil.BootTime);
		DesignConsoleTextControl.DisplayOnce("  Current Time: " + TimeUtil.CurrentTime);
		ShowDateTime("Current Date", TimeUtil.CurrentDate);
		DesignConsoleTextControl.DisplayOnce("  Has Server Time: " + TimeUtil.HasServerTime);
		string bestSource = TimeManager.Instance.AnySourceForTimestampType(Rebar.Util.Timestamp.TimestampType.ServerTime);
		DesignConsoleTextControl.DisplayOnce("  Time Source: " + bestSource);
		Rebar.Util.Timestamp before = Rebar.Util.Timestamp.NewElapsedRealtimeTimestamp();
		// One elapsed-realtime timestamp is converted through both sources, so the difference is
		// only the gap between them; for example, 2500 ms against 1000 ms gives +1.500 s.
		Rebar.Util.Timestamp wallClock = TimeManager.Instance.ConvertElapsedRealtime(before, " wallClock");
		Rebar.Util.Timestamp serverTime = TimeManager.Instance.ConvertElapsedRealtime(before, bestSource);
		double offsetSeconds = (serverTime.TimestampMillis - wallClock.TimestampMillis) / 1000.0;
		// Negative offsets already carry a minus sign from ToString, so only non-negative ones get
		// a plus.
		DesignConsoleTextControl.DisplayOnce("  Server Time offset: " + (offsetSeconds >= 0 ? "+" : "") + offsetSeconds.ToString("F3") + " s");
		
		DesignConsoleTextControl.DisplayOnce("<b>Unity Time</b>");
		DesignConsoleTextControl.DisplayOnce("  Time:" + Time.time);
		DesignConsoleTextControl.DisplayOnce("  Unscaled Time:" + Time.unscaledTime);
		DesignConsoleTextControl.DisplayOnce("  Fixed Time:" + Time.fixedTime);
		DesignConsoleTextControl.DisplayOnce("  Realtime Since Startup:" + Time.realtimeSinceStartup);
		DesignConsoleTextControl.DisplayOnce("  Time Since Level Load:" + Time.timeSinceLevelLoad);

		DesignConsoleTextControl.DisplayOnce("<b>.NET DateTime</b>");
		ShowDateTime("Now", System.DateTime.Now);
		
		DesignConsoleTextControl.DisplayOnce("<b>ObleVia GameTime</b>");
		ShowDateTime("Now", Rebar.Util.GameTime.Now);
		
	}
}
