using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Prime31;
using Rebar;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

// Challenges, achievements, quests, tutorials, rewards over time and sound, over the bundled
// catalog and a new save.
public class RewardsTests : IDisposable
{
	readonly SaveGame game;
	readonly AudioMixer mixer;

	static void ForgetDataFolder()
	{
		typeof(ApplicationUtils).GetField("path", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	public RewardsTests()
	{
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "rewards-tests-" + Guid.NewGuid().ToString("N"));
		Engine.Reset();
		ForgetDataFolder();
		var groups = Enum.GetNames(typeof(SoundCategory));
		mixer = new AudioMixer("Mixer", new[] { "Master" }.Concat(groups.Select(g => "Master/" + g)), new[] { "Normal" },
			groups.Select(g => g + "Volume").Concat(new[] { "SFXVolume" }));
		SoundManager.Initialize(mixer);
		game = new ObleViaSaveManager(false).CurrentSaveGame;
		new GameObject("Dialogs").AddComponent<DialogRoot>();
		Engine.Frames(2);
	}

	public void Dispose()
	{
		ForgetDataFolder();
		PlayGameServices.Achievements.Clear();
		PlayGameServices.Quests.Clear();
		SoundOverrideManager.LocationOverrides = SoundOverrideManager.SledOverrides = SoundOverrideManager.GearOverrides = null;
	}

	Currency Coins
	{
		get { return game.Currency.GetCurrency(CurrencyType.Premium); }
	}

	// A location's challenge is met by the run's variables, pays its reward and is replaced;
	// a skipped one raises its level and is replaced too.
	[Fact]
	public void ChallengeIsMetPaidAndReplacedAndSkipRaisesItsLevel()
	{
		const string location = "GlacierLevel";
		var challenge = game.Challenges.GetActiveChallenges(location).Single();
		challenge.SetActive(game.Variables.LocalContext, true);
		var increment = typeof(Stats).GetMethod("Increment" + challenge.Challenge.Variable);
		increment.Invoke(game.Stats, new[] { Convert.ChangeType(challenge.GoalAmount, increment.GetParameters()[0].ParameterType) });
		Assert.True(challenge.CheckCompleted(game.Variables.LocalContext));
		int level = game.Challenges.GetChallengeLevel(challenge.ID, location);
		var award = game.Challenges.CompleteChallengeAndApplyAward(challenge);
		Assert.Equal(award.GetCurrency(CurrencyType.Premium).Amount, Coins.Balance);
		Assert.True(Coins.Balance > 0);
		Assert.Equal(level + 1, game.Challenges.GetChallengeLevel(challenge.ID, location));
		challenge.Completed = true;
		game.Challenges.ReplaceChallenge(challenge);
		var active = game.Challenges.GetActiveChallenges(location);
		Assert.Equal(2, active.Length);
		Assert.DoesNotContain(challenge, active);

		var skipped = active[0];
		level = game.Challenges.GetChallengeLevel(skipped.ID, location);
		game.Challenges.SkipChallenge(skipped, true);
		Assert.Equal(level + 1, game.Challenges.GetChallengeLevel(skipped.ID, location));
		Assert.DoesNotContain(skipped, game.Challenges.GetActiveChallenges(location));

		// With the second slot that the met challenge opened, Thief River Falls holds the boss; while
		// it is in progress there, that level's prefab spawns the boss at game start.
		InitializeObleVia.InitializeEvaluatorVariables();
		var spawner = Resources.Load<GameObject>("ThiefRiverFallsLand").GetComponent<InstantiateAtGameStart>();
		var spawn = ExpressionParser.ParseInfixToExpression(spawner.Expression);
		game.PreferencesData.CurrentLevel = location;
		Assert.Equal(0, spawn.GetValue(game.Variables.GlobalContext));
		game.PreferencesData.CurrentLevel = "ThiefRiverFallsLevel";
		Assert.Contains(game.Challenges.GetActiveChallenges(), c => c.Challenge.Boss);
		Assert.Equal(1, spawn.GetValue(game.Variables.GlobalContext));
		Assert.NotNull(spawner.Prefabs[0].GetComponent<ChasePlayerBoss>());
	}

	// A run's coins unlock an achievement tier in the save and at Play Games; an accepted quest
	// on the same coins completes and its row's claim pays the award, answered on a later frame.
	[Fact]
	public void AchievementTierUnlocksAndQuestIsClaimed()
	{
		PlayGameServices.Achievements.Add(new GPGAchievementMetadata { achievementId = "ach_coins_1", state = 1 });
		PlayGameServices.Quests.Add(new GPGQuest { questId = "q1", name = "Coins", questDescription = "Collect 50 coins",
			state = (int)GPGQuestState.ACCEPTED,
			currentMilestone = new GPGQuestMilestone { questId = "q1", questMilestoneId = "m1", eventId = GameQuests.CoinsCollected,
				targetCount = 50, rewardData = "{\"awd\":{\"prm\":40}}" } });
		GameServices.Authenticate();
		QuestsManager.RefreshQuests();
		Engine.Frame();
		game.Achievements.BecomeCurrentGame();

		game.Stats.IncrementCoinsCollected(50);
		game.Achievements.UpdateAchievements();
		Assert.True(game.GameData.Achievements[3]);
		Assert.Equal(0, PlayGameServices.Achievements.Single(a => a.achievementId == "ach_coins_1").state);
		UnityEngine.Object.Instantiate(Resources.Load<GameObject>("QuestsMenu"));
		Engine.Frames(2);
		var row = UnityEngine.Object.FindObjectOfType<QuestRow>();
		row.Claim();
		Engine.Frames(2);
		Assert.Equal("CLAIMED", row.ClaimButtonText.text);
		Assert.Equal(40, Coins.Balance);
	}

	// The free gift tutorial starts when the gift is there and ends when the gift is
	// claimed; each claim pays and waits longer for the next. Offer-wall currency reaches the save.
	[Fact]
	public void FreeGiftTutorialAndGiftWaitsGrow()
	{
		game.Tutorials.Step(TutorialStep.FreeGiftAvailable);
		Engine.Frames(1);
		Assert.Equal(Tutorial.FreeGift, game.Tutorials.ActiveTutorial);
		game.Tutorials.Step(TutorialStep.FreeGiftOpened);
		Assert.Equal(TutorialStep.FreeGiftOpened, game.Tutorials.LastStep);
		var root = new GameObject("Screen").AddComponent<ScreenRoot>();
		root.SaveGame = game;
		root.OpenOverlay("Gift");
		Engine.Frames(2);
		((GiftOverlay)root.CurrentSceneOverlay).Claim();
		Assert.Equal(100, Coins.Balance);
		Assert.True(game.Tutorials.HasSeenTutorial(Tutorial.FreeGift));
		Assert.Null(game.Tutorials.ActiveTutorial);
		var first = game.Gifts.NextGiftTime - GameTime.Now;
		Assert.False(game.Gifts.GiftAvailable);
		game.GameData.ScheduleData.NextFreeGiftTime = DateTime.MinValue;
		game.Gifts.ClaimGift();
		Assert.True(game.Gifts.NextGiftTime - GameTime.Now > first);

		TapjoyUnity.Tapjoy.Connect();
		TapjoyUnity.Tapjoy.CurrencyBalance = 30;
		TapjoyUnity.Tapjoy.GetCurrencyBalance();
		Assert.Equal(230, Coins.Balance);
		TapjoyUnity.Tapjoy.CurrencyBalance = 0;
		TapjoyUnity.Tapjoy.GetCurrencyBalance();

		// Back at the menu after a run, new upgrades the coins afford start the sled shop's tutorial.
		game.PreferencesData.CurrentLevel = "ThiefRiverFallsLevel";
		game.Tutorials.SetHasSeenTutorial(Tutorial.SignIn);
		game.Stats.Data.GamesPlayedCount = 1;
		Scenes.Register();
		Engine.LoadScene("GameScene");
		Engine.Frames(3);
		Assert.Equal(Tutorial.SledShopUpgrades, game.Tutorials.ActiveTutorial);

		// After the first gift the menu's unlock ribbon, clicked with its sound, opens the free gear
		// choice; the gear chosen is owned and equipped.
		UnityEngine.Object.FindObjectOfType<UnlockRibbon>().SendMessage("OnPointerClick", new UnityEngine.EventSystems.PointerEventData(null));
		Engine.Frames(2);
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying && s.clip.name == "SFX_UI_Click_Forward");
		var choice = UnityEngine.Object.FindObjectsOfType<GearChoiceButton>().Last();
		choice.Click();
		Assert.Equal(1, game.Inventory[choice.Gear.ID]);
		Assert.Equal(choice.Gear.ID, game.Prefs.CurrentGear);
	}

	// Effects play through their groups with gear over sled over location, the menu starts
	// the music, and turning sounds off takes the effects to -80 dB.
	// The sled shop's tutorial waiting in the queue behind a dialog ignores the shop's steps.
	[Fact]
	public void QueuedSledShopTutorialIgnoresStepsUntilShown()
	{
		game.Currency.GetCurrency(CurrencyType.Premium).AwardInGame(1000, "test");
		game.Stats.Data.GamesPlayedCount = 1;
		MessageQueue.GameMessages.QueueAlert("first");
		game.Tutorials.Step(TutorialStep.SledShopUpgradeAvailable);
		game.Tutorials.Step(TutorialStep.SledShopDisplayed);
		Assert.Null(game.Tutorials.LastStep);
		MessageQueue.GameMessages.Clear();
	}

	[Fact]
	public void SoundsFollowOverridesMusicAndSettings()
	{
		var inventory = Catalog.Instance.Inventory;
		SoundOverrideManager.LocationOverrides = inventory.Get<Level>("ThiefRiverFallsLevel").Sounds;
		SoundOverrideManager.SledOverrides = inventory.Get<Sled>("Yeti900Sled").Sounds;
		SoundOverrideManager.GearOverrides = inventory.Get<Gear>("MagnetGear").Sounds;
		var gas = SoundManager.PlaySound(SoundEffect.GameplayCollectGas);
		Assert.Equal("Game", gas.outputAudioMixerGroup.name);
		Assert.Equal(0.5f, gas.volume);
		Assert.Equal(0.7f, SoundManager.PlaySound(SoundEffect.GameplaySledIdle).volume);
		Assert.Equal(0.8f, SoundManager.PlaySound(SoundEffect.GameplayLandedSafely).volume);

		typeof(MusicManager).GetField("situation", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, MusicSituation.None);
		MusicManager.Situation = MusicSituation.Menu;
		var music = UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(s => s.isPlaying && s.clip.name == "MUS_Menu");
		Assert.Equal("Music", music.outputAudioMixerGroup.name);
		game.PreferencesData.SoundsDisabled = true;
		SoundManager.SetSoundsEnabled(game);
		float volume;
		mixer.GetFloat("SFXVolume", out volume);
		Assert.Equal(GameplayConfigurationConstants.Instance.MasterVolume - 80, volume);
	}
}
