/*
 * Turns gameplay notifications into per-run statistics on the save game. Each destroyed snowman,
 * scarecrow, hay bale part, barrel part or log pile, and each collected boss collectible, adds 1
 * to its counter. Head-carry notifications add the carried distance. Initialize must run first,
 * because it stores the save game the handlers use and registers them; SetupVariables then sets
 * the current gear to 1 and clears the previous run's stats. Observers are removed when the
 * component is destroyed.
 */
using UnityEngine;

using Rebar.Util;
using Rebar.Saving;

public class ChallengeVariableController : MonoBehaviour
{
	public GameSceneController Controller;
	
	private SaveGame SaveGame;
	
	public void Initialize(SaveGame saveGame)
	{
		SaveGame = saveGame;

		NotificationCenter.DefaultCenter.AddObserver(SnowmanExploded, "SnowmanRootPartSnowmanDestroyedNotification");
		NotificationCenter.DefaultCenter.AddObserver(SnowmanHeadCarried, "SnowmanHeadCarriedNotification");
		NotificationCenter.DefaultCenter.AddObserver(ScarecrowExploded, "ScarecrowBaseScarecrowDestroyedNotification");
		NotificationCenter.DefaultCenter.AddObserver(ScarecrowHeadCarried, "ScarecrowHeadCarriedNotification");
		NotificationCenter.DefaultCenter.AddObserver(HayBalePartExploded, "HayBalePartExplodeNotification");
		NotificationCenter.DefaultCenter.AddObserver(BarrelPartExploded, "BarrelPartExplodeNotification");
		NotificationCenter.DefaultCenter.AddObserver(LogPileDismantled, "LogRootPartLogPileBustedNotification");
		NotificationCenter.DefaultCenter.AddObserver(BossCollectibleCollected, "BossCollectibleCollectedNotification");

		SetupVariables();
	}
	
	void OnDestroy() {
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	void SetupVariables()
	{
		var currentGear = SaveGame.Prefs.CurrentGear;
		// The current gear key is set to 1 in the shared variables, where challenge expressions
		// can test it.
		EvaluatorVariables.Instance[currentGear] = 1;
		SaveGame.Stats.ClearRunStats();
	}
	
	void SnowmanExploded(Notification note)
	{
		SaveGame.Stats.IncrementSnowmenDestroyed(1);
	}

	void SnowmanHeadCarried(Notification note) {
		// The distance must be stored in UserInfo as a boxed float; any other type makes the cast
		// throw.
		var carryDistance = (float) note.UserInfo["ChallengePartHeadCarryDistanceKey"];
		SaveGame.Stats.IncrementSnowmanHeadCarryDistance(carryDistance);
	}

	void ScarecrowExploded(Notification note)
	{
		SaveGame.Stats.IncrementScarecrowsDestroyed(1);
	}

	void ScarecrowHeadCarried(Notification note) {
		var carryDistance = (float) note.UserInfo["ChallengePartHeadCarryDistanceKey"];
		SaveGame.Stats.IncrementScarecrowHeadCarryDistance(carryDistance);
	}

	void HayBalePartExploded(Notification note)
	{
		SaveGame.Stats.IncrementHayBalesDestroyed(1);
	}
	void BarrelPartExploded(Notification note)
	{
		SaveGame.Stats.IncrementBarrelsDestroyed(1);
	}
	
	void LogPileDismantled(Notification note)
	{
		SaveGame.Stats.IncrementLogStacksDestroyed(1);
	}

	void BossCollectibleCollected(Notification note) {
		SaveGame.Stats.IncrementBossCollectibles(1);
	}

}
