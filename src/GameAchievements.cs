using System.Collections.Generic;
using UnityEngine;
using Rebar;
using Rebar.Util;

public class GameAchievements {
	private SaveGame SaveGame;
	private EvaluatorVariables context;
	
	private Dictionary<string, int> pastProgress = new Dictionary<string, int>();

	public GameAchievements(SaveGame saveGame) {
		this.SaveGame = saveGame;
		
		context = new EvaluatorVariables();
		this.SaveGame.AddToContext(context);
	}

	/// <summary>
	/// Records a baseline only for variables not yet seen, so the first update counts only gains
	/// made after this call.
	/// </summary>
	public void BecomeCurrentGame() {
		foreach(TieredAchievement ach in Catalog.Instance.Achievements) {
			foreach(TieredAchievement.AchievementCompletionInfo tier in ach.Tiers) {
				string gameServiceVariable = tier.GameServiceVariable;

				if(!pastProgress.ContainsKey(gameServiceVariable)) {
					int stat = (int) EvaluatorVariables.Instance.GetValue(gameServiceVariable, ref context);
					pastProgress[gameServiceVariable] = stat;
				}
			}
		}
	}
	
	public void UpdateAchievements() {
		Dictionary<string, int> newProgress = new Dictionary<string, int>();
		
		foreach(TieredAchievement ach in Catalog.Instance.Achievements) {
			foreach(TieredAchievement.AchievementCompletionInfo tier in ach.Tiers) {
				string gameServiceVariable = tier.GameServiceVariable;

				// this should be the only query we do per GameServiceVariable per tier
				int totalForGameServices;
				if(!newProgress.TryGetValue(gameServiceVariable, out totalForGameServices)) {
					newProgress[gameServiceVariable] = totalForGameServices = (int) EvaluatorVariables.Instance.GetValue(gameServiceVariable, ref context);
				}
				
				// Only the gain since the previous update goes to game services; zero or negative
				// gains skip the tier.
				int forGameServices = totalForGameServices - pastProgress.Get<int, string, int>(gameServiceVariable, 0);
				
				if(forGameServices > 0) {
					int localProgress;
					string var = tier.Variable;
					if(!newProgress.TryGetValue(var, out localProgress)) {
						newProgress[var] = localProgress = (int) EvaluatorVariables.Instance.GetValue(var, ref context);
					}

					SetOrIncrementAchievementProgress(tier, forGameServices, totalForGameServices, localProgress);
				}
			}
		}

		// Both game-service and local values are kept, so the next update measures against this
		// one.
		pastProgress = newProgress;
	}
	
	public void SetOrIncrementAchievementProgress(TieredAchievement.AchievementCompletionInfo tier, int toAddToGameServices, int totalForGameServices, int total) {
		var achievements = SaveGame.GameData.Achievements;

		if(!achievements[tier.UniqueIndex] || tier.Repeats) { // if locally locked OR if it's repeated local

			// Game services get progress only while the tier is locally locked and does not
			// restart.
			if(!achievements[tier.UniqueIndex] && !tier.Restarts) {
				AchievementsManager.SetOrIncrementAchievementProgress(tier.AchievementID, toAddToGameServices, totalForGameServices, tier.GameServicesAmount);
			}
			
			// offset first, so completion is after unlock
			// to ensure that local and remote complete AT the same time.
			// otherwise displaying achievements centrally is hard
			int offset = achievements.GetOffset(tier.UniqueIndex);

			// smart offsetting; if restarted local, check if goals < that offset. If so, start over.
			if(tier.Restarts && offset > total) {
				// The stat fell below what was already counted, so counting starts again from
				// zero.
				achievements.SetOffset(tier.UniqueIndex, 0);
				offset = 0;
			}

			// subtract the local offset
			int forLocal = total - offset;
			
			// check if local needs this amount.
			if(forLocal >= tier.Amount) {
				achievements.Achieve(tier.UniqueIndex);

				// for repeating achievements, add the offset
				if(tier.Repeats) {
					// Each repeat needs another Amount. Example: Amount 10, offset 10, total 25
					// achieves and moves the offset to 20.
					achievements.SetOffset(tier.UniqueIndex, tier.Amount + achievements.GetOffset(tier.UniqueIndex));
				}
				
				AchievementsManager.UnlockAchievementOnce(tier.AchievementID);
			}
		}
	}
}
