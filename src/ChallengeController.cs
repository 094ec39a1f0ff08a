/*
 * Drives challenge progress during a game. Game start and game over notifications toggle every
 * active challenge's run state, and while the scene is in a play state each frame checks
 * unfinished challenges for completion. A completion plays a sound, shows an alert during play,
 * applies the award through the save game and stores it in Rewards, which ChallengeAwardAnimator
 * reads to animate payouts. At game over the remaining challenges and the gear unlock expressions
 * are checked before run stats are cleared.
 */
using System.Collections.Generic;

using Rebar;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using Rebar.Changelist;

using UnityEngine;

public class ChallengeController : GameMenuController
{
	#region private
	ActiveChallenge[] activeChallenges;
	/// <summary>
	/// Per challenge, progress divided by its notify interval and truncated; progress 7 with
	/// interval 2 stores 3.
	/// </summary>
	int[] lastActiveChallengeProgress;
	#endregion
	
	public Dictionary<string, AwardData> Rewards = new Dictionary<string, AwardData>();
	
	public ActiveChallenge[] ActiveChallenges
	{
		get
		{
			if(activeChallenges == null)
			{
				activeChallenges = GameController.SaveGame.Challenges.GetActiveChallenges();
				
				// Rebuilt only when missing or sized for a different number of challenges.
				if(lastActiveChallengeProgress == null || lastActiveChallengeProgress.Length != activeChallenges.Length) {
					lastActiveChallengeProgress = new int[activeChallenges.Length];
					for(int i = 0; i < activeChallenges.Length; i++) {
						lastActiveChallengeProgress[i] = (int) (activeChallenges[i].GetProgress(GameController.SaveGame.Variables.LocalContext) / activeChallenges[i].ProgressNotifyInterval);
					}
				}
			}
			
			return activeChallenges;
		}
	}

	void Awake() {
		NotificationCenter.DefaultCenter.AddObserver(GameStarted, "GameSceneControllerGameStarted");
		NotificationCenter.DefaultCenter.AddObserver(GameEnded, "GameSceneControllerGameOver");
		
		// Completed challenges left in the save are swapped for new ones once the save is
		// available.
		GameController.RunWhenSaveGameLoaded(ReplaceCompletedChallenges);
	}
	
	void ReplaceCompletedChallenges()
	{
		foreach(var challenge in ActiveChallenges)
		{
			if(challenge.Completed)
			{
				GameController.SaveGame.Challenges.ReplaceChallenge(challenge);
			}
		}
	}
	
	void OnDestroy() {
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	void GameStarted(Rebar.Util.Notification note) {
		SetChallengesActive(true);
	}
	
	void GameEnded(Rebar.Util.Notification note) {
		// Deactivating first banks multi-run progress and counts the try, so the completion check
		// below sees the whole run.
		SetChallengesActive(false);
		
		foreach(var challenge in ActiveChallenges) {
			if(!challenge.Completed && challenge.CheckCompleted(GameController.SaveGame.Variables.LocalContext)) {
				CompletedChallenge(challenge);
			}
		}

		var newFeats = CheckGearChallenges(GameController.SaveGame, GameController.SaveGame.Variables.LocalContext);
	
		foreach(var item in newFeats) {
			MessageQueue.GameMessages.QueueItemUnlock(item, SoundEffect.UIUndocumentedChallengeComplete);
		}

		// Cleared last, after challenges and gear have been checked against this run.
		GameController.SaveGame.Stats.ClearRunStats();
	}
	
	bool CanCompleteChallengesInCurrentGameState
	{
		get 
		{
			var gameState = GameController.State;
			return gameState == GameSceneController.GameState.Play || 
					gameState == GameSceneController.GameState.Crash || 
						gameState == GameSceneController.GameState.OutOfGas;
		}
	}

	void Update() {
		if(GameController.IsTutorialLocation) {
			return;
		}
		if(CanCompleteChallengesInCurrentGameState)
		{
			int index = 0;
			foreach(var challenge in ActiveChallenges)
			{
				if(challenge.Completed) {
					continue;
				}
				var levelLocalContext = GameController.SaveGame.Variables.LocalContext;
				bool completed = challenge.CheckCompleted(levelLocalContext);
				if(completed)
				{
					CompletedChallenge(challenge);
				}
				else
				{
					int newProgressInterval = (int) (challenge.GetProgress(levelLocalContext) / challenge.ProgressNotifyInterval);
					if(newProgressInterval != lastActiveChallengeProgress[index]) {
						lastActiveChallengeProgress[index] = newProgressInterval;
					}
				}
				
				++index;
			}
			
		}
	}
	
	void CompletedChallenge(ActiveChallenge completedChallenge) {
		SoundManager.PlaySound(SoundEffect.GameplayChallengeComplete);

		// Alerts appear only in the Play, Crash or OutOfGas states; the award is applied either
		// way.
		if(CanCompleteChallengesInCurrentGameState) {
			DisplayCompletion(completedChallenge);
		}
		
		AwardData savedAward = GameController.SaveGame.Challenges.CompleteChallengeAndApplyAward(completedChallenge);
		var premium = GameController.SaveGame.Currency.GetCurrency(CurrencyType.Premium);
		int premiumReward = (int) savedAward.GetCurrency(CurrencyType.Premium).Amount;
		// The premium offset is lowered by the awarded amount here and raised by the same amount
		// when ChallengeDisplay.QueueRewardDisplay plays the payout.
		premium.Offset -= premiumReward;
		Rewards[completedChallenge.ID] = savedAward;
		
		var levelKey = GameController.SaveGame.PreferencesData.CurrentLevel;
		var challengeCounts = GameController.SaveGame.GameData.Challenges.ChallengeCounts;
		// Counts completions per current level, starting from 0 for a level not yet in the map.
		challengeCounts[levelKey] = challengeCounts.Get(levelKey, 0) + 1;
	}
	
	void DisplayCompletion(ActiveChallenge completedChallenge) {
		GameObject challengeInstance = null;
		// challengeInstance is assigned inside the callback, so the lines below need
		// PrefabLoader.Load to run it before returning.
		PrefabLoader.Load("ChallengeCompleted", (loaded) => {
			challengeInstance = Instantiate(loaded);
		});
		
		challengeInstance.GetComponent<ChallengeAlert>().SetActiveChallenge(completedChallenge);
		challengeInstance.transform.SetParent(InterfaceController.SubmenuRoot, false);
	}

	/// <summary>
	/// Awards one of each catalog gear that the player holds none of and whose challenge expression
	/// is nonzero in the context, and returns the awarded items; each expression is parsed again on
	/// every call.
	/// </summary>
	public static List<Item> CheckGearChallenges(SaveGame saveGame, EvaluatorVariables context) {
		var gear = new List<Item>();
		foreach(Gear catalogGear in Catalog.Instance.Inventory.GetItems<Gear>()) {
			if(catalogGear.Challenge != null && saveGame.Inventory[catalogGear.ID] == 0) {
				bool containsRandomness;
				var challengeFunction = ExpressionParser.ParseInfixToFunction(catalogGear.Challenge, out containsRandomness);
				if(challengeFunction(context).IsNonZero()) {
					saveGame.Inventory.AwardInGame(catalogGear.ID, 1);
					gear.Add(catalogGear);
				}
			}
		}
		
		return gear;
	}
	
	void SetChallengesActive(bool newActive) {
		var localContext = GameController.SaveGame.Variables.LocalContext;
		foreach(var activeChallenge in ActiveChallenges) {
			activeChallenge.SetActive(localContext, newActive);
		}
	}
}
