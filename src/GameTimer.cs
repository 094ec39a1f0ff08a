/*
 * Adds whole seconds of real time to the saved total play time while unpaused; Pause flushes
 * elapsed seconds before stopping, and Resume restarts the clock so paused time is never counted.
 */
using Rebar.Util;

public class GameTimer {
	private SaveGame SaveGame;
	private long loadTimestamp;
	
	bool paused;
	
	public GameTimer(SaveGame saveGame) {
		this.SaveGame = saveGame;

		loadTimestamp = TimeManager.GetElapsedRealtime();
	}
	
	public void Update() {
		if(!paused) {
			long currentTimestamp = TimeManager.GetElapsedRealtime();
			// Milliseconds to whole seconds; 2500 ms adds 2 and the other 500 ms carry over.
			int seconds = (int) ((currentTimestamp - loadTimestamp) * 0.001);
			SaveGame.PreferencesData.TotalPlayTime += seconds;
			
			loadTimestamp += seconds * 1000L;
		}
	}
	
	public void Pause() {
		Update();
		paused = true;
	}
	
	public void Resume() {
		loadTimestamp = TimeManager.GetElapsedRealtime();
		paused = false;
	}
	
	public double Value {
		get {
			// Includes the unflushed fractional seconds, so this can run ahead of the saved total.
			return SaveGame.PreferencesData.TotalPlayTime + (
				paused ? 0 : (TimeManager.GetElapsedRealtime() - loadTimestamp) * 0.001);
		}
	}
}
