/*
 * Shows the active challenge at ChallengeIndex in one UI slot, with its goal, the amount left, a
 * failed or completed look and a skip button. Skipping a boss challenge goes through a store
 * purchase. Any other skip asks for a rewarded video, and falls back to spending premium currency
 * or a static ad when the video does not finish. Reward and replacement animations are queued on
 * the game message queue, so the animator triggers, the currency payout and the save-game
 * replacement run in order behind earlier messages.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Rebar;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using Rebar.Changelist;
using Rebar.Sauron;

[System.Serializable]
public class ChallengeDisplay : GameMenuController
{
	public bool PreGameDisplay = false;
	public Text Description;
	public Animator Animator;
	public IconDisplayer Icon;
	public Image Background;
	public Sprite IncompleteBackground;
	public Sprite CompleteBackground;
	public Button SkipButton;

	public int ChallengeIndex = 0;

	/// <summary>
	/// Snapshot taken by UpdateDisplay; it stays as shown until the next refresh, even if the save
	/// game's list changes.
	/// </summary>
	private ActiveChallenge displayedChallenge;
	
	void OnEnable() {
		// Refreshes once the save is loaded, treating the GameOver state as the end of the game.
		GameController.RunWhenSaveGameLoaded(() => UpdateDisplay (GameController.State == GameSceneController.GameState.GameOver));
	}

	public void ShowNewChallenge() {
		UpdateDisplay(true);
		if(DisplayedChallenge != null) {
			SoundManager.PlaySound(SoundEffect.UINewChallengeAvailable);
		}
	}

	public void SkipChallenge() {
	
		ActiveChallenge currentChallenge = DisplayedChallenge;
		
		if(currentChallenge.Challenge.Boss) {
			// Boss skips are store items keyed by the challenge ID, @ and the current level.
			var challengeItem = (ChallengeItem) Catalog.Instance.Inventory.Get(currentChallenge.ID + "@" + GameController.SaveGame.PreferencesData.CurrentLevel);
			string message = "Make an In App Purchase to skip this challenge?";
			var cost = challengeItem.GetStoreItem().DisplayPrice;
			if(cost != null) {
				message = string.Format("Pay {0} to skip this challenge?", cost);
			}

			MessageQueue.GameMessages.QueueMessage(new DialogMessage(message, "Skip Challenge", "OK", "CANCEL"), result => {
				if(result.Result == DialogResult.Yes) {
					var skipResult = challengeItem.GetStoreItem().Purchase(GameController.SaveGame, "skipChallenge", 1);
					skipResult.HandlePurchaseResult(GameController.SaveGame, () => DoSkipChallenge(true));
				}
			});
		}
		else {
			MessageQueue.GameMessages.QueueMessage(new DialogMessage("Watch a video to skip this challenge?", "Skip Challenge", "OK", "CANCEL"), result => {
				if(result.Result == DialogResult.Yes) {
					// open ad
					IncentivizedAdLoader.LoadAndShowIncentivizedInterstitial("skip_challenge", adResult => {
						switch(adResult) {
						case IncentivizedAdResult.Canceled:
							break;
						case IncentivizedAdResult.ContentUnavailable:
						case IncentivizedAdResult.NotCompleted:
							// Cost comes from the catalog value SkipChallengeCoinCost, or 100 when
							// that value is unset.
							var skipCost = (int) Catalog.Instance.GetValue("SkipChallengeCoinCost", null, 100);
							
							// With enough premium balance the player is offered a paid skip;
							// otherwise a static ad is the remaining way to skip.
							if(GameController.SaveGame.Currency.GetCurrency(CurrencyType.Premium).Balance >= skipCost) {
								MessageQueue.GameMessages.QueueMessage(new DialogMessage("Video Failed\nPay " + skipCost + " Cat Cash to skip this challenge?", "Skip Challenge", "OK", "CANCEL"), payResult => {
									if(payResult.Result == DialogResult.Yes) {
										if(GameController.SaveGame.Currency.GetCurrency(CurrencyType.Premium).Spend(skipCost, "skipChallenge")) {
											DoSkipChallenge(false);
										}
									}
								});
							}
							else {
								StaticAdDialog.ShowStaticAd(GameController.SaveGame, success => {
									if(success) {
										DoSkipChallenge(false);
									} else {
										MessageQueue.GameMessages.QueueMessage(new DialogMessage("Video Failed. Check your Internet connection and try again later.", "Skip Challenge", "OK"));
									}
								});
							}
							break;
						case IncentivizedAdResult.Completed:
							DoSkipChallenge(false);
							break;
						}
					});
				}
			});
		} 
		
	}

	void DoSkipChallenge(bool alreadyAwardedCompletion) {
		var saveGame = GameController.SaveGame;
		var challenge = DisplayedChallenge;

		// The purchase path passes true and the video and coin paths pass false; the save game
		// receives the negation.
		saveGame.Challenges.SkipChallenge(challenge, !alreadyAwardedCompletion);
		Animator.SetTrigger("completed");
		
		if(challenge.Challenge.Boss) {
			ItemUnlockDisplayerExtension.QueueItemUnlock(MessageQueue.GameMessages, challenge.Challenge);
		}
	}
	
	/// <summary>
	/// Queues the completion sequence in this order. First comes the completing trigger. For a
	/// positive reward, the payout then restores the premium offset that ChallengeController
	/// lowered and flies the currency from the icon. After a wait of 1.575 (0 with no reward) come
	/// the completed trigger and the challenge's replacement, and last a 0.67 pause.
	/// </summary>
	public void QueueRewardDisplay(int currencyRewardAmount) {
		MessageQueue.GameMessages.QueueMessage(new InvisibleActionMessage(0f), r => {
			Animator.SetTrigger("completing");
		});
		
		float delay = 0f;
		if(currencyRewardAmount > 0) {
			delay = 1.575f;

			MessageQueue.GameMessages.QueueMessage(new InvisibleActionMessage(0f), r => {
				var premium = GameController.SaveGame.Currency.GetCurrency(CurrencyType.Premium);
				premium.Offset += currencyRewardAmount;
				UIController.AwardedCurrencyDuringUI(currencyRewardAmount, Icon.transform.position);
			});
		} else {
			Debug.LogWarning("No payout for " + DisplayedChallenge.Challenge.ID);
		}

		MessageQueue.GameMessages.QueueMessage(new InvisibleActionMessage(delay), r => {
			Animator.SetTrigger("completed");
			// Update after starting the completed animation.
			GameController.SaveGame.Challenges.ReplaceChallenge(DisplayedChallenge);
		});

		MessageQueue.GameMessages.QueueMessage(new InvisibleActionMessage(0.67f), null);
	}
	
	public void QueueDisplayNewChallenge() {
		Animator.SetBool("new", true);
		// Update after sending the set animator.
		MessageQueue.GameMessages.QueueMessage(new InvisibleActionMessage(0f), r => {
			Animator.SetBool("new", false);
			UpdateDisplay(true);
		});
	}
	
	private ActiveChallenge CurrentChallenge
	{
		get
		{
			// Read fresh from the save game on every access, unlike the controller's cached array;
			// null when the index is past its end.
			var activeChallenges = GameController.SaveGame.Challenges.GetActiveChallenges();
			if(activeChallenges.Length > ChallengeIndex)
			{
				return activeChallenges[ChallengeIndex];
			}

			return null;
		}
	}
	
	public ActiveChallenge DisplayedChallenge 
	{
		get {
			return displayedChallenge;
		}
	}
	
	private void UpdateDisplay(bool updatingAtEndOfGame = false)
	{
		displayedChallenge = CurrentChallenge;
		// The background shows only with a challenge, and outside the end of the game only while
		// the controller's cached list also reaches this index.
		Background.gameObject.SetActive(displayedChallenge != null && (updatingAtEndOfGame || GameController.ChallengeController.ActiveChallenges.Length > ChallengeIndex));
		
		if(displayedChallenge != null)
		{
			var challenge = displayedChallenge.Challenge;
			var progress = displayedChallenge.GetProgress(GameController.SaveGame.Variables.LocalContext);
			
			var initialDisplayText = challenge.DisplayText;
			if(displayedChallenge.Failed && !PreGameDisplay) {
				initialDisplayText += " FAILED.";
			} else if(!PreGameDisplay && !updatingAtEndOfGame || challenge.MultipleRun) {
				if(!displayedChallenge.Completed) {
					initialDisplayText += " <size=" + 60 + "><color=#e28632>{1} to go.</color></size>";
				}
			} 
			// {0} is the goal and {1} what remains, clamped at 0: a goal of 10 with progress 4
			// shows 6, and with progress 13 shows 0.
			Description.text = string.Format(initialDisplayText, (int) displayedChallenge.GoalAmount, Mathf.Max(0, (int) (displayedChallenge.GoalAmount - progress)));
			
			var skipButton = SkipButton;
			if(skipButton) {
				var timesPlayed = GameController.SaveGame.GameData.Stats.GamesPlayedCount;
				var challengeItem = (ChallengeItem) Catalog.Instance.Inventory.Get(displayedChallenge.ID + "@" + GameController.SaveGame.PreferencesData.CurrentLevel);

				var isBoss = challenge.Boss;
				// Visible after at least one game has been played and once Tries reaches
				// TriesBeforeSkipping; for bosses it also needs a store item.
				skipButton.gameObject.SetActive(timesPlayed > 0 && displayedChallenge.Tries >= displayedChallenge.Challenge.TriesBeforeSkipping && (!isBoss || challengeItem.GetStoreItem() != null));
			}

			Icon.DisplayItem = challenge;
			Background.sprite = displayedChallenge.Completed ? CompleteBackground : IncompleteBackground;
		}
	}
}
