/*
 * Runs the gameplay scene: it loads the selected level and background under GameContent, decides
 * at start-up whether to open a tutorial, trial or sign-in flow or start a run directly, and
 * tracks the run through the GameState values. Collectible and gear notifications observed from
 * Start feed stats, currency and level regeneration, and OnDestroy removes those observers. Ending
 * a run goes through GameOver, which offers one gas refill by ad or Cat Cash when the sled ran out
 * of gas, before EndGame saves, reports and posts GameOverNotification. UI state reaches animators
 * only through named bool parameters, and pausing freezes the time queue and non-UI audio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rebar;
using Rebar.Config;
using Rebar.Ui;
using Rebar.Util;
using Rebar.Sauron;
using Rebar.Saving;
using Rebar.UI;
using Rebar.Game.IncentivizedAds;

public class GameSceneController : SceneController
{
	public const string GameSceneLoadedNotification = "GameSceneLoaded";
	public const string GameOverNotification = "GameSceneControllerGameOver";
	public const string ScoreKey = "Score";
	public const string IsHighScoreKey = "IsHighScore";
	public const string SaveGameLoaded = "GameSceneControllerSaveGameLoaded";
	public const string GameStartedNotification = "GameSceneControllerGameStarted";
	public const string DismissMoveNotification = "GameSceneControllerDismissMoveNotification";

	/// <summary>
	/// Key under which Settings stores, and LoadScene reads, whether a run should start without
	/// waiting at the menu.
	/// </summary>
	private const string StartGameImmediatelyKey = "startImmediately";

	public enum GameState
	{
		Menu,
		Play,
		Crash,
		OutOfGas,
		GameOver
	}

	public const string PausedChangedNotification = "GameSceneControllerPausedChanged";
	public FollowObject CameraController;
	public UIController InterfaceController;
	public Canvas RiderCanvas;
	public List<Animator> GameStateAnimators;
	public Canvas GUICanvas;
	public List<SimpleFollowObject> FollowsRider;
	public Transform GameContent;
	/// <summary>
	/// Start acts on this only when no message, tutorial or start-up dialog is pending.
	/// </summary>
	private bool startImmediately;
	public SnowmobileController SnowmobileController;
	private ObleViaLevel level;
	private ActionRunner actionRunner;
	private bool saveGameLoaded;
	/// <summary>
	/// Actions queued by RunWhenSaveGameLoaded before Awake; Awake runs them once and then sets the
	/// list to null.
	/// </summary>
	private List<Action> runWhenSaveGameLoaded = new List<Action>();
	public StatsController StatsDisplay;
	public ChallengeController ChallengeController;
	public ChallengeVariableController ChallengeVariableController;
	/// <summary>
	/// Limits the gas refill offer to one per instance of this controller.
	/// </summary>
	private bool mulliganUsed;

	protected override string NotificationName
	{
		get { return GameSceneLoadedNotification; }
	}

	public GameState State { get; private set; }

	public ActionRunner ActionRunner
	{
		get
		{
			// Added to this object on first use and set to run its actions in parallel.
			if(actionRunner == null)
			{
				actionRunner = gameObject.AddComponent<ActionRunner>();
				actionRunner.RunInParallel = true;
			}

			return actionRunner;
		}
	}

	public bool IsTutorialLocation
	{
		get;
		private set;
	}

	void InstantiateLevel(GameObject go)
	{
		var levelObj = (GameObject)UnityEngine.Object.Instantiate(go);
		levelObj.transform.parent = GameContent;
		level = levelObj.GetComponent<ObleViaLevel>();
		// A configured seed override makes level generation repeatable.
		if(GameplayConfigurationConstants.Instance.OverrideSeed)
		{
			level.Deterministic = true;
			level.RandomSeed = GameplayConfigurationConstants.Instance.OverrideSeedValue;
		}
		level.SetGameController(this);
	}

	protected override void Awake()
	{
		base.Awake();
		// Set before the queued actions run, so an action that calls RunWhenSaveGameLoaded runs at
		// once instead of adding to the list being iterated.
		saveGameLoaded = true;
		SnowmobileController.SaveGame = SaveGame;
		ChallengeVariableController.Initialize(SaveGame);

		foreach(var action in runWhenSaveGameLoaded)
		{
			action();
		}
		runWhenSaveGameLoaded = null;

		NotificationCenter.DefaultCenter.PostNotification(SaveGameLoaded, this);
	}

	void Start ()
	{
		MusicManager.Situation = MusicSituation.Menu;

		State = GameState.Menu;

		NotificationCenter.DefaultCenter.AddObserver(CatCashCollected, "CatCashCollectedNotification");
		NotificationCenter.DefaultCenter.AddObserver(GoatCollected, "MountainGoatCollectedNotification");
		NotificationCenter.DefaultCenter.AddObserver(LavaRockRidden, "LavaRockHitSnowmobileNotification");
		NotificationCenter.DefaultCenter.AddObserver(GearChanged, "GearChangedNotification");

		// A level already in the scene is reused; only otherwise is IsTutorialLocation read from
		// level data, so it stays false for a level placed in the scene.
		level = GameObject.FindObjectOfType<ObleViaLevel>();
		if(level == null)
		{
			var levelData = (Level)Catalog.Instance.Inventory.Get(SaveGame.PreferencesData.CurrentLevel);

			// Downloads are not allowed here; a level that is not ready falls back to
			// ThiefRiverFallsLevel, and that choice is saved into preferences.
			ObleViaLevelDownloadManager.Instance.EnsureLevelReady(levelData, LevelDownloadAllowance.Never);
			if(!ObleViaLevelDownloadManager.Instance.IsLevelReady(levelData))
			{
				levelData = (Level)Catalog.Instance.Inventory.Get("ThiefRiverFallsLevel");
				SaveGame.PreferencesData.CurrentLevel = "ThiefRiverFallsLevel";
			}
			IsTutorialLocation = levelData.IsTutorial;

			SoundOverrideManager.LocationOverrides = levelData.Sounds;

			PrefabLoader.Load(levelData.LandPrefab, InstantiateLevel, false);

			PrefabLoader.Load(levelData.BackgroundPrefab, background =>
			{
				var backgroundObj = (GameObject)UnityEngine.Object.Instantiate(background);
				backgroundObj.transform.parent = GameContent;
			}, false);
		}
		else
		{
			level.SetGameController(this);
		}

		SnowmobileController.RefreshSled();

		// Set by every start-up branch that opens a dialog or overlay, which keeps the automatic
		// start below from running over it.
		var startedEventOverDialog = false;
		if(IsTutorialLocation)
		{
			SetAnimatorBools("TutorialLocation", true);
			if(SaveGame.Tutorials.HasSeenTutorial(Tutorial.Controls))
				SetAnimatorBools("RepeatTutorial", true);

			SaveGame.Tutorials.Step(TutorialStep.ControlStart);
			// The tutorial location starts its run at once, whatever startImmediately says.
			StartGame();
		}
		else if(SaveGame.Trial.Ready())
		{
			startedEventOverDialog = true;
			OpenOverlay("StartTrial", null);
		}
		else if(SaveGame.Trial.Expiring())
		{
			startedEventOverDialog = true;
			OpenOverlay("EndTrial", null);
		}
		else if(!SaveGame.Tutorials.HasSeenTutorial(Tutorial.SignIn))
		{
			// Offered once after the tutorial location; either answer counts as seen.
			startedEventOverDialog = true;
			FacebookSigninDialogManager.DisplayFacebookDialog(SaveGame, MessageQueue.GameMessages, () =>
			{
				SaveGame.Tutorials.SetHasSeenTutorial(Tutorial.SignIn);
				UserFunnel.TutorialFinished(IdentityProviderFacebook.Instance.Authenticated);
			});
		}

		if(IAP.IsUnconsumedPurchasesInitialized)
		{
			ConsumeUnconsumedPurchases();
		}
		else
		{
			// Declared before it is assigned so the handler can unsubscribe itself after its first
			// call.
			EventHandler<EventArgs> HandleUnconsumedPurchasesInitialized = null;
			HandleUnconsumedPurchasesInitialized = (sender, e) => 
			{
				ConsumeUnconsumedPurchases();
				IAP.UnconsumedPurchasesInitialized -= HandleUnconsumedPurchasesInitialized;
			};
			IAP.UnconsumedPurchasesInitialized += HandleUnconsumedPurchasesInitialized;
		}

		MoneyTreeDialog.ShowForGame(SaveGame);

		// An automatic start also waits while any game message is queued.
		if(!MessageQueue.GameMessages.HasQueuedMessages)
		{
			if(!SaveGame.Tutorials.ActiveTutorial.HasValue && !startedEventOverDialog && startImmediately)
			{
				StartGame();
			}
		}
	}

	public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
	{
		base.LoadScene(game, userInfo);
		// Defaults to false when the load settings lack the key.
		startImmediately = userInfo.Get(StartGameImmediatelyKey, false);
	}

	public static Dictionary<string, object> Settings(bool startGameImmediately = false)
	{
		var settings = new Dictionary<string, object>();
		settings.Add(StartGameImmediatelyKey, startGameImmediately);
		return settings;
	}

	public void RunWhenSaveGameLoaded(Action runOnLoad)
	{
		if(saveGameLoaded)
			runOnLoad();
		else
			runWhenSaveGameLoaded.Add(runOnLoad);
	}

	void ConsumeUnconsumedPurchases()
	{
		// Runs after a 0.1 second delay rather than inline.
		ThreadingUtil.Instance.RunLater(() =>
		{
			LostIAPConsumer.CheckForUnconsumedInAppPurchases(SaveGame, Catalog.Instance);
		}, 0.1f);
	}

	public override bool MainContentHidden
	{
		get { return base.MainContentHidden; }
		set
		{
			base.MainContentHidden = value;
			if(value)
			{
				MusicManager.Situation = MusicSituation.SubMenu;
				GUICanvas.worldCamera.clearFlags = CameraClearFlags.Depth;
			}
			else
			{
				// Gameplay music returns only for states within a run; Menu and GameOver get menu
				// music.
				MusicManager.Situation = State != GameState.Menu && State != GameState.GameOver ? MusicSituation.GamePlay : MusicSituation.Menu;
				GUICanvas.worldCamera.clearFlags = CameraClearFlags.Nothing;
			}
		}
	}

	public void RefreshLevel()
	{
		level.Generate ();
	}

	public void StartGame()
	{
		MusicManager.Situation = MusicSituation.GamePlay;
		AnalyticsEvents.OutingStarted(SaveGame);

		var stats = SaveGame.Stats;
		stats.PlayingTutorial = IsTutorialLocation;
		stats.IncrementGamesPlayed();

		State = GameState.Play;
		SetAnimatorBools("Play", true);
		// Both first-use flags come from the saved stats as they stand when the run starts.
		SaveGame.Stats.CharacterHasPerformedTrickBefore = SaveGame.GameData.Stats.CharactersWithTricks.Contains(SnowmobileController.CurrentData.GearController.SelectedGear.ID);
		SaveGame.Stats.IsNewSkin = !SaveGame.GameData.Stats.SledSkinsUsed.Contains(SaveGame.Prefs.SelectedSledSkin);
		StatsDisplay.StartStats();

		foreach (var follow in FollowsRider)
		{
			// Every follower tracks the current rider and is enabled for the run.
			follow.Followed = SnowmobileController.CurrentData.Rider.transform;
			follow.enabled = true;
		}

		NotificationCenter.DefaultCenter.PostNotification(GameStartedNotification, this);
	}


	void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	void CatCashCollected(Notification note)
	{
		// The coin stat counts one per pickup, while a super coin awards the catalog's value, 5
		// when the catalog has none.
		SaveGame.Stats.IncrementCoinsCollected(1);

		var collected = 1;
		if(((CatCash)note.Sender).SuperCoin)
		{
			collected = (int)Catalog.Instance.GetValue("Gameplay.SuperCoinValue", null, 5d);
		}
		UIController.AwardCurrencyDuringGameplay(collected, "collectInGame");
	}

	void GoatCollected(Notification note)
	{
		SaveGame.Stats.IncrementGoatsCollected(1);

		var collected = ((MountainGoat)note.Sender).RewardAmount;
		UIController.AwardCurrencyDuringGameplay(collected, "collectFromGoat");
	}

	void LavaRockRidden(Notification note)
	{
		SaveGame.Stats.IncrementRocksRidden(1);
	}

	void GearChanged(Notification note)
	{
		RefreshLevel();
	}

	public void ReloadLevel(bool startGameImmediately = false)
	{
		// Passing null keeps the current level.
		GotoLevel(null, startGameImmediately);
	}

	public void GotoLevel(string level, bool startGameImmediately = false)
	{
		SaveGame.Boost.EndBoost();
		if(level != null)
			SaveGame.PreferencesData.CurrentLevel = level;
		// Ends any boost and reloads the whole scene, carrying startGameImmediately through
		// Settings.
		SceneLoadHelper.LoadWithSceneTransition("GameScene", GameSceneLoadedNotification, SaveGame, Settings(startGameImmediately));
	}

	public void SetAnimatorBools(string boolName, bool value)
	{
		// Only animators that have a parameter of this name are changed, so one name can drive a
		// subset of the animators; the search in each stops at the first match.
		foreach(var animator in GameStateAnimators)
		{
			for (var index = 0; index < animator.parameters.Length; index++)
			{
				var parameter = animator.parameters[index];
				if(parameter.name == boolName)
				{
					animator.SetBool(parameter.nameHash, value);
					break;
				}
			}
		}
	}

	public void ExitTutorial()
	{
		SaveGame.Tutorials.Step(TutorialStep.ControlEnd);
		SaveGame.Prefs.Data.CurrentLevel = "ThiefRiverFallsLevel";

		// Resets time dilation before the scene reloads.
		TimeDilator.ResetTime();
		ReloadLevel();
	}

	public void EndRun()
	{
		TimeDilator.ResetTime();
		SnowmobileController.StopSled();
		GameOver(AnalyticsEvents.GameOverReasons.PlayerEnded);
	}

	public void SledStopping()
	{
		SetAnimatorBools("Play", false);
	}

	public void RestartSled()
	{
		State = GameState.Play;
		SetAnimatorBools("Play", true);
	}

	public void Crashed()
	{
		State = GameState.Crash;
	}

	public void RanOutOfGas()
	{
		State = GameState.OutOfGas;
	}

	public void GameOver(AnalyticsEvents.GameOverReasons reason)
	{
		// The first out-of-gas ending disables this controller and the sled and sets mulliganUsed
		// before asking, so a second out-of-gas ending goes straight to EndGame.
		if(State == GameState.OutOfGas && !mulliganUsed)
		{
			enabled = false;
			SnowmobileController.enabled = false;
			mulliganUsed = true;

			AskForGasMulligan(reason);
		}
		else
		{
			// Keeps an already ended run from being ended twice.
			if (State != GameState.GameOver)
			{
				EndGame(reason);
			}
		}
	}

	void AskForGasMulligan(AnalyticsEvents.GameOverReasons reason)
	{
		// Yes shows a rewarded ad: a completed ad refills, a timed-out ad asks again, and any
		// other result offers to spend Cat Cash when the premium balance covers the cost (100 by
		// default) or else falls back to a static ad. Every No or failure ends the game.
		MessageQueue.GameMessages.QueueMessage("Watch a video to fill your gas tank and continue your run?", "Mulligan", result => {
			if(result.Result == DialogResult.Yes)
			{
				IncentivizedAdLoader.LoadAndShowIncentivizedInterstitial("gas_mulligan", adResult =>
				{
					var currency = SaveGame.Currency.GetCurrency(CurrencyType.Premium);
					var coinCost = Catalog.Instance.GetIntValue("MulliganCoinCost", null, 100);
					if(adResult == IncentivizedAdResult.Completed)
					{
						ActivateGasMulligan();
					}
					else if(adResult == IncentivizedAdResult.TimedOut)
					{
						// Asks again with the same reason; mulliganUsed is already set, so the
						// retry does not use up a further offer.
						AskForGasMulligan(reason);
					}
					else if(currency.Balance >= coinCost)
					{
						MessageQueue.GameMessages.QueueMessage($"Video Failed. Would you like to pay {coinCost} Cat Cash to refill your gas tank?", "Mulligan", r => 
						{
							if(r.Result == DialogResult.Yes)
							{
								currency.Spend(coinCost, "gasMulligan");
								ActivateGasMulligan();
							}
							else
							{
								EndGame(reason);
							}
						},
						"PAY",
						"NO");
					}
					else
					{
						StaticAdDialog.ShowStaticAd(SaveGame, success =>
						                                      {
							if (success)
							{
								ActivateGasMulligan();
							}
							else
							{
								EndGame(reason);
							}
						});
					}
				});
			}
			else
			{
				EndGame(reason);
			}
		}, 
		"YES",
		"NO");
	}

	void ActivateGasMulligan()
	{
		SnowmobileController.ActuallyRefillTank();
		// Undoes the disabling done in GameOver so the run continues; State is not changed here.
		enabled = true;
		SnowmobileController.enabled = true;
	}

	void EndGame(AnalyticsEvents.GameOverReasons reason)
	{
		// Saves before the tutorial check, so tutorial runs are saved too but skip analytics, the
		// GameOver state and the notification.
		ObleViaSaveManager.Instance.SaveData(false);

		if(IsTutorialLocation)
			return;

		AnalyticsEvents.OutingFinished(SaveGame, StatsDisplay.FarthestX, mulliganUsed, reason);

		// Re-enables the controller, which GameOver disabled when a declined or failed gas refill
		// led here.
		enabled = true;
		State = GameState.GameOver;
		// The run's distance is its score; it is a high score when it beats the location's record
		// before the stats take it in.
		var userInfo = new Dictionary<string, object> { { ScoreKey, StatsDisplay.FarthestX }, { IsHighScoreKey, StatsDisplay.FarthestX > SaveGame.Stats.CurrentLocationStats.FarthestX } };
		StatsDisplay.UpdateStats(true);
		SaveGame.Achievements.UpdateAchievements();

		NotificationCenter.DefaultCenter.PostNotification(GameOverNotification, this, userInfo);

		SetAnimatorBools("Done", true);

		MusicManager.Situation = MusicSituation.GameOver;
	}

	public void ResetStateForTutorial()
	{
		State = GameState.Play;
	}

	public override void NavigateBack()
	{
		// Back from the menu leaves for the main scene except at the tutorial location; during
		// play it toggles pause, and other states ignore it.
		if(State == GameState.Menu)
		{
			if(!IsTutorialLocation)
			{
				SceneLoadHelper.LoadWithSceneTransition("MainScene", "MainSceneLoaded", SaveGame);
			}
		}
		else if(State == GameState.Play)
		{
			Paused = !Paused;
		}
	}

	/// <summary>
	/// Suspending the app pauses a running game; returning does not resume it.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if(pauseStatus && State == GameState.Play)
		{
			Paused = true;
		}
	}

	void OnApplicationFocus(bool focusStatus)
	{
		// Losing focus pauses a running game in the same way, without resuming on regaining it.
		if(!focusStatus && State == GameState.Play)
		{
			Paused = true;
		}
	}

	private bool paused;
	public bool Paused
	{
		get { return paused; }
		set
		{
			// Only a real change during play is applied; in any other state the setter does
			// nothing.
			if(paused != value && State == GameState.Play)
			{	// We can not pause in the tut because we want to focus the player to do a specific thing and pausing the game would cause them to do it slow which interfers with some tut messages.
				if(!IsTutorialLocation || SaveGame.Tutorials.HasSeenTutorial(Tutorial.Controls))
				{
					paused = value;
					if(paused)
					{
						StatsDisplay.UpdateStats(false);
						SetAnimatorBools("Pause", true);
						TimeDilator.InterruptQueue();
						suspendedAudioSources = new List<AudioSource>();
						var audioSources = FindObjectsOfType<AudioSource>();
						foreach(var source in audioSources)
						{
							// Only playing sources routed to a mixer group other than UI are
							// paused and remembered; sources with no group keep playing.
							if(source.isPlaying && source.outputAudioMixerGroup != null && source.outputAudioMixerGroup.name != "UI")
							{
								source.Pause();
								suspendedAudioSources.Add(source);
							}
						}
					}
					else
					{
						SetAnimatorBools("Pause", false);
						TimeDilator.ResumeQueue();
						if(suspendedAudioSources != null)
						{
							foreach(var source in suspendedAudioSources)
							{
								source.Play();
							}
							// Cleared after resuming so the same sources are not played again on a
							// later resume.
							suspendedAudioSources = null;
						}
					}

					// Posted only when the value actually changed.
					NotificationCenter.DefaultCenter.PostNotification(PausedChangedNotification, this);
				}
			}
		}
	}
	private List<AudioSource> suspendedAudioSources;

	protected override void OverlayWillAppear (SceneOverlay overlay)
	{
		// NoCoins is set only for the coin pack overlay but cleared when any overlay disappears.
		if(overlay is CoinPacksMenuController)
		{
			SetAnimatorBools("NoCoins", true);
		}
	}

	protected override void OverlayWillDisappear (SceneOverlay overlay)
	{
		SetAnimatorBools("NoCoins", false);
	}
}
