/*
 * Once the save is loaded, sets its Text to CHALLENGE when exactly one challenge is recorded, and
 * to CHALLENGES otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class PluralizeChallengeTitleIfAppropriate : GameMenuController {
	void OnEnable() {
		GameController.RunWhenSaveGameLoaded(PluralizeIfAppropriate);
	}
	
	void PluralizeIfAppropriate() {
		int count = GameController.SaveGame.GameData.Challenges.ChallengeCount;
		GetComponent<Text>().text = count == 1 ? "CHALLENGE" : "CHALLENGES";
	}
}
