using System;
using System.IO;
using System.Reflection;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using Xunit;

// The stores run over the bundled catalog and a new save, on a screen of their own.
public class StoreTests : IDisposable
{
	readonly SaveGame game;
	readonly ScreenRoot root;

	static void ForgetDataFolder()
	{
		typeof(ApplicationUtils).GetField("path", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	public StoreTests()
	{
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "store-tests-" + Guid.NewGuid().ToString("N"));
		Engine.Reset();
		ForgetDataFolder();
		var groups = new[] { "Master", "Master/Music", "Master/UI", "Master/Game" };
		SoundManager.Initialize(new UnityEngine.Audio.AudioMixer("Mixer", groups, new[] { "Normal" }, new string[0]));
		game = new ObleViaSaveManager(false).CurrentSaveGame;
		root = new GameObject("Screen").AddComponent<ScreenRoot>();
		root.SaveGame = game;
		Engine.Frames(2);
	}

	public void Dispose()
	{
		ForgetDataFolder();
	}

	Currency Coins
	{
		get { return game.Currency.GetCurrency(CurrencyType.Premium); }
	}

	T Open<T>(string overlay) where T : SceneOverlay
	{
		root.OpenOverlay(overlay);
		Engine.Frames(2);
		return (T)root.CurrentSceneOverlay;
	}

	// J8: gear is bought with coins and used (its values override the catalog's); the trial lends
	// unowned gear for the catalog's count of runs and gives it back.
	[Fact]
	public void GearIsBoughtUsedAndLentOnTrial()
	{
		var menu = Open<GearMenuController>("GearMenu");
		menu.ScrollController.Scrolled(new Vector2(1f / 3, 0));
		Coins.AwardInGame(600, "test");
		menu.ScrollController.BuyGear();
		Assert.Equal(100, Coins.Balance);
		Assert.Equal(1, game.Inventory["MagnetGear"]);
		menu.ScrollController.UseGear();
		Assert.Equal("MagnetGear", game.Prefs.CurrentGear);
		Assert.Equal(0.1, Catalog.Instance.GetValue("Gameplay.SuperCoinDensity", null), 6);

		game.GameData.Stats.GamesPlayedCount = 2;
		game.Tutorials.SetHasSeenTutorial(Tutorial.SignIn);
		Assert.True(game.Trial.Ready());
		var trial = Open<TrialOverlay>("StartTrial");
		Assert.Equal("Golden", trial.GearName.text);
		trial.Accept();
		Assert.Equal("GoldenGear", game.Prefs.CurrentGear);
		Assert.Equal(2, Catalog.Instance.GetValue("Currency.Multiplier", null), 6);
		Assert.False(game.Trial.Ready());
		game.GameData.Stats.GamesPlayedCount = 5;
		Assert.True(game.Trial.Expiring());
		Open<TrialOverlay>("EndTrial").Accept();
		Assert.Equal("MagnetGear", game.Prefs.CurrentGear);
		Assert.Equal(1, Catalog.Instance.GetValue("Currency.Multiplier", null), 6);
	}
}
