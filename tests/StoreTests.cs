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
		Catalog.Reinitialize();
		var groups = new[] { "Master", "Master/Music", "Master/UI", "Master/Game", "Master/Environment", "Master/Rider", "Master/Weather", "Master/SledSurface", "Master/Engine" };
		SoundManager.Initialize(new UnityEngine.Audio.AudioMixer("Mixer", groups, new[] { "Normal" }, new string[0]));
		game = new ObleViaSaveManager(false).CurrentSaveGame;
		root = new GameObject("Screen").AddComponent<ScreenRoot>();
		root.SaveGame = game;
		MessageQueue.GameMessages.Clear();
		MessageQueue.SystemMessages.Clear();
		typeof(MessageQueue).GetField("currentMessage", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Dialog.InitializeWithDialogPrefab(Resources.Load<GameObject>("Dialog"));
		new GameObject("Dialogs").AddComponent<DialogRoot>();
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

	// Gear is bought with coins and used (its values override the catalog's); the trial lends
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
		Assert.True(menu.ScrollController.Selected.activeSelf);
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

	// The gear list refreshes when an overlay over it (the coin store) closes.
	[Fact]
	public void GearListRefreshesWhenTheCoinStoreOverItCloses()
	{
		var menu = Open<GearMenuController>("GearMenu");
		menu.OpenOverlay("CoinStore");
		Engine.Frames(2);
		menu.CurrentSceneOverlay.Close();
		Engine.Frames(2);
		Assert.Null(menu.CurrentSceneOverlay);
	}

	// A reload clears the game's messages even when a cleared message's callback queues another.
	[Fact]
	public void ReloadClearsGameMessagesWhoseCallbackQueuesAnother()
	{
		MessageQueue.GameMessages.QueueAlert("first", "Alert", r => MessageQueue.SystemMessages.QueueAlert("next"));
		Engine.Frames(2);
		NotificationCenter.DefaultCenter.PostNotification("SaveManagerDataWillReload");
		Engine.Seconds(1);
		Assert.False(MessageQueue.GameMessages.HasQueuedMessages);
		Assert.Equal(new[] { "next" }, Array.ConvertAll(UnityEngine.Object.FindObjectsOfType<Dialog>(), d => d.Message));
	}

	static Dialog Answer(string expected, bool yes = true)
	{
		Engine.Seconds(1);
		for (int i = 0; i < 120 && UnityEngine.Object.FindObjectOfType<Dialog>() == null; i++)
		{
			Engine.Frame();
		}
		var dialog = UnityEngine.Object.FindObjectOfType<Dialog>();
		Assert.Contains(expected, dialog.Message);
		if (yes) dialog.Yes(); else dialog.No();
		Engine.Seconds(1);
		return dialog;
	}

	// A sled is bought with coins and equipped; with too few coins the shortage dialog opens
	// the coin store.
	[Fact]
	public void SledIsBoughtAndTooFewCoinsOpenTheCoinStore()
	{
		StoreItem sled = Catalog.Instance.Store.Get("M6000SESled");
		// The M6000 SE unlocks with a third location.
		InitializeObleVia.InitializeEvaluatorVariables();
		game.Inventory.AwardInGame("GlacierLevel");
		sled.Purchase(game, "sledStore").HandlePurchaseResult(game);
		Answer("enough Cat Cash");
		Assert.IsType<CoinPacksMenuController>(root.CurrentSceneOverlay);
		Assert.Equal(0, game.Inventory["M6000SESled"]);

		Coins.AwardInGame(1200, "test");
		sled.Purchase(game, "sledStore").HandlePurchaseResult(game, () => game.PreferencesData.CurrentSled = "M6000SESled");
		Assert.Equal(200, Coins.Balance);
		Assert.Equal(1, game.Inventory["M6000SESled2017Skin"]);
		Assert.Equal("M6000SESled", game.PreferencesData.CurrentSled);

		// An owned skin is chosen from the sled's skin list.
		game.PreferencesData.CurrentSled = "Lynx2000Sled";
		Catalog.Instance.Store.Get("Lynx2000SledFlameSkin").Purchase(game, "skins");
		var menu = Open<SledMenuController>("SledMenu");
		menu.OpenSkinsMenu();
		Engine.Frames(2);
		var flames = Array.Find(UnityEngine.Object.FindObjectsOfType<SledSkinDisplayer>(), d => d.Item.ID == "Lynx2000SledFlameSkin");
		((SledSkinController)menu.CurrentSceneOverlay).SkinSelected(flames);
		Assert.Equal("Lynx2000SledFlameSkin", game.Prefs.SelectedSkinForSled("Lynx2000Sled"));
	}

	// The list holds the owned levels and the one for sale; buying spends the coins.
	[Fact]
	public void LevelSelectListsAndBuysLevels()
	{
		var menu = Open<LevelSelectMenuController>("LevelSelectMenu");
		var list = menu.GetComponentInChildren<LevelSelectController>();
		list.Scrolled(new Vector2(1, 0));
		Assert.Equal("Glacier", list.LevelName.text);
		Coins.AwardInGame(2500, "test");
		list.BuyLevel();
		Assert.Equal(500, Coins.Balance);
		Assert.Equal(1, game.Inventory["GlacierLevel"]);
	}

	// Billing answers unpaid, so a pack ends in the store error; paid (a test's own switch),
	// the trust fund pays out day by day through the money tree.
	[Fact]
	public void CoinPacksAnswerUnpaidAndTrustFundPaysOverDays()
	{
		var store = Open<CoinPacksMenuController>(ScreenRoot.CoinStoreOverlayName);
		var packs = store.GetComponentsInChildren<CoinPackDisplayer>();
		packs[0].Buy();
		Engine.Frames(2);
		Answer("Billing");
		Assert.Equal(0, Coins.Balance);

		Prime31.GoogleIAB.PaidForTests = true;
		try
		{
			packs[2].Buy();
			Rebar.IAP.restoreCompletedTransactions();
		}
		finally
		{
			Prime31.GoogleIAB.PaidForTests = false;
		}
		Engine.Frames(2);
		var tree = UnityEngine.Object.FindObjectOfType<MoneyTreeDialog>();
		Assert.Equal("300", tree.Withdrawal.text);
		tree.Claim();
		tree.Yes();
		Assert.Equal(300, Coins.Balance);
		Assert.Equal(600, game.Transactions.GetWithdrawableCurrency(Rebar.Util.GameTime.Now.AddDays(2), CurrencyType.Premium));
	}
}
