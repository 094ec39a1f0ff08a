/*
 * Walks the challenge displayers in order and queues a reward animation, with its premium amount,
 * for each completed challenge. The first empty slot that comes after a completed one then gets a
 * new-challenge reveal.
 */
using UnityEngine;
using Rebar.Saving;
using Rebar.Util;

public class ChallengeAwardAnimator : GameMenuController {
	public ChallengeDisplay[] ChallengeDisplayers;

	public void QueueChallengeCompletions() {
		ChallengeController challengeController = GameController.ChallengeController;
		bool awardedPremium = false;
		foreach(var displayer in ChallengeDisplayers) {
			if(displayer.DisplayedChallenge != null && displayer.DisplayedChallenge.Completed) {
				var award = challengeController.Rewards.Get(displayer.DisplayedChallenge.ID, null);
				AwardEntryCurrency currency = null;
				if(award != null) {
					currency = award.GetCurrency(CurrencyType.Premium);
				}

				// Zero when no award was recorded or the award has no premium currency.
				displayer.QueueRewardDisplay(currency != null ? (int) currency.Amount : 0);
				
				awardedPremium = true;
			} else if(displayer.DisplayedChallenge == null) {
				if(awardedPremium) {
					displayer.QueueDisplayNewChallenge();
					break;
				}
			}
		}
	}
}
