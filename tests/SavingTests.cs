using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using DaveyM69.Components;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using Stubs.Ntp;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SavingTests : IDisposable
{
	static string SaveFile
	{
		get { return Path.Combine(ApplicationUtils.PersistentDataPath, "FakeCognito", "Main", "Main"); }
	}

	/// <summary>
	/// ApplicationUtils keeps the first data folder it is asked for; each test here starts from a
	/// new one and leaves none kept for the tests after it.
	/// </summary>
	static void ForgetDataFolder()
	{
		typeof(ApplicationUtils).GetField("path", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	public SavingTests()
	{
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "saving-tests-" + Guid.NewGuid().ToString("N"));
		Engine.Reset();
		ForgetDataFolder();
		Catalog.Reinitialize();
	}

	public void Dispose()
	{
		ForgetDataFolder();
	}

	static SaveGame EmptyGame()
	{
		return new SaveGame(new GameData(), new PreferencesData(), new IdentityData(), new MergedTransactionDataBase());
	}

	// A new save is written at start-up; coins earned and spent, a sled bought and a stat
	// change are read back the same by the next start in the same data folder.
	[Fact]
	public void ChangesAreReadBackAfterARestart()
	{
		ObleViaSaveManager manager = new ObleViaSaveManager(false);
		Assert.True(File.Exists(SaveFile));

		SaveGame game = manager.CurrentSaveGame;
		Currency coins = game.Currency.GetCurrency(CurrencyType.Premium);
		coins.AwardInGame(1500, "collectInGame");
		Assert.True(coins.Spend(200, "gasMulligan"));
		// The M6000 SE unlocks with a third location.
		InitializeObleVia.InitializeEvaluatorVariables();
		game.Inventory.AwardInGame("GlacierLevel");
		Catalog.Instance.Store.Get("M6000SESled").Purchase(game, "test");
		game.Stats.Data.CoinsCollected += 42;
		game.PreferencesData.CurrentSled = "M6000SESled";
		game.GameData.Achievements.Achieve(3);
		Assert.Equal(AbstractSaveManager.SaveResult.Success, manager.SaveData(false));
		Assert.Equal(AbstractSaveManager.SaveResult.NotRequired, manager.SaveData(false));

		SaveGame loaded = new ObleViaSaveManager(false).CurrentSaveGame;
		Assert.NotSame(game, loaded);
		Assert.Equal(300, loaded.Currency.GetCurrency(CurrencyType.Premium).Balance);
		Assert.Equal(1, loaded.Inventory["M6000SESled"]);
		Assert.Equal(42, loaded.GameData.Stats.CoinsCollected);
		Assert.Equal("M6000SESled", loaded.PreferencesData.CurrentSled);
		Assert.Equal(1, loaded.GameData.Achievements.GetUnlockedCount(3));
		Assert.False(loaded.GameData.DiffersFrom(game.GameData));
	}

	// Recovery data whose progress differs from the local game's opens the conflict scene;
	// the recovered game, once chosen there, is kept after a restart. Other accounts' and
	// unreadable data are refused.
	[Fact]
	public void ConflictingRecoveryDataOpensTheConflictScene()
	{
		ObleViaSaveManager manager = new ObleViaSaveManager(false);
		manager.CurrentSaveGame.GameData.Stats.GamesPlayedCount = 7;
		manager.SaveData(false);
		string recovered = File.ReadAllText(SaveFile);
		manager.CurrentSaveGame.GameData.Stats.GamesPlayedCount = 2;
		manager.SaveData(false);

		Engine.RegisterScene("MainScene", () => { });
		Engine.RegisterScene("ConflictScene", () => new GameObject("ConflictScene").AddComponent<ConflictSceneController>());
		Assert.Equal(ErrorCode.NoError, manager.LoadRecoveryData(recovered, false).Code);
		Engine.Frame();
		ConflictSceneController controller = UnityEngine.Object.FindObjectOfType<ConflictSceneController>();
		Assert.NotNull(controller);
		Assert.Equal(2, manager.CurrentSaveGame.GameData.Stats.GamesPlayedCount);

		controller.KeepRemote();
		Engine.Frame();
		Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
		Assert.Equal(7, manager.CurrentSaveGame.GameData.Stats.GamesPlayedCount);
		manager = new ObleViaSaveManager(false);
		Assert.Equal(7, manager.CurrentSaveGame.GameData.Stats.GamesPlayedCount);

		Assert.Equal(ErrorCode.CorruptData, manager.LoadRecoveryData("not a save", false).Code);
		manager.CurrentSaveGame.Identity.ID = "someone";
		manager.SaveData(false);
		string theirs = File.ReadAllText(SaveFile);
		manager.SignOutAndResetGame();
		Assert.Equal(ErrorCode.InvalidUser, manager.LoadRecoveryData(theirs, false).Code);
	}

	// A code in its date window (by server time) pays its contents once, when claimed; used
	// and expired codes say so.
	[Fact]
	public void PromoCodePaysOnce()
	{
		using (NtpResponder ntp = new NtpResponder(0))
		{
			ntp.Start();
			SNTPClient.ServerOverride = "127.0.0.1:" + ntp.Port;
			TimeManager.UnitTestResetInstance();
			bool received = false;
			object token = NotificationCenter.DefaultCenter.AddObserver(note => received = true, TimeUtil.ServerTimeReceivedNotification);
			TimeUtil.NeedAccurateTime();
			for (int i = 0; i < 300 && !received; i++)
			{
				Engine.Frame();
				Thread.Sleep(10);
			}
			NotificationCenter.DefaultCenter.RemoveObserver(token);
		}

		SaveGame game = new ObleViaSaveManager(false).CurrentSaveGame;
		Currency coins = game.Currency.GetCurrency(CurrencyType.Premium);
		PromoCodeResult result = PromoCodeResult.InvalidCode;
		game.PromoCodes.HandleCode("Welcome", r => result = r);
		Assert.Equal(PromoCodeResult.Success, result);
		Assert.Equal(0, coins.Balance);
		// Closing the "You got" alert claims the code's contents.
		TransactionData redeemed = Assert.Single(game.Transactions.GetUnclaimedTransactions());
		game.Transactions.ClaimTransaction(redeemed);
		Assert.Equal(500, coins.Balance);

		game.PromoCodes.HandleCode("welcome", r => result = r);
		Assert.Equal(PromoCodeResult.AlreadyRedeemedLocally, result);
		game.PromoCodes.HandleCode("WINTER2016", r => result = r);
		Assert.Equal(PromoCodeResult.Expired, result);
		Assert.Equal(500, coins.Balance);
		Assert.Equal(500, new ObleViaSaveManager(false).CurrentSaveGame.Currency.GetCurrency(CurrencyType.Premium).Balance);
	}

	[Fact]
	public void SpendingMoreThanTheBalanceTakesNothing()
	{
		SaveGame game = EmptyGame();
		Currency coins = game.Currency.GetCurrency(CurrencyType.Premium);
		coins.AwardInGame(100, "gift");
		Assert.False(coins.Spend(150, "shop"));
		Assert.Equal(100, coins.Balance);
		Catalog.Instance.Store.Get("M6000SESled").Purchase(game, "shop");
		Assert.Equal(0, game.Inventory["M6000SESled"]);
		Assert.Equal(100, coins.Balance);
		Assert.True(coins.Spend(100, "shop"));
		Assert.Equal(0, coins.Balance);
	}

	// A trust fund pays its daily part on each calendar day from the purchase day; what was
	// withdrawn counts once, and the award it came from is not changed.
	[Fact]
	public void TrustFundPaysByDate()
	{
		SaveGame game = EmptyGame();
		AwardData pack = AwardDataParser.Instance.ConstructFromDictionary(new Dictionary<string, object>
		{
			{ "trustFund", new Dictionary<string, object> { { "prm", new Dictionary<string, object> { { "amount", 3000 }, { "perDay", 300 } } } } }
		});
		TransactionData transaction = new TransactionData(game, "order-1", new DateTime(2026, 12, 1, 18, 0, 0));
		transaction.Contents = pack;
		game.Transactions.AddTransaction(transaction);

		Assert.Equal(300, game.Transactions.GetWithdrawableCurrency(new DateTime(2026, 12, 1, 23, 0, 0), CurrencyType.Premium));
		Assert.Equal(600, game.Transactions.GetWithdrawableCurrency(new DateTime(2026, 12, 2, 0, 30, 0), CurrencyType.Premium));
		game.Transactions.WithdrawAll(new DateTime(2026, 12, 2, 0, 30, 0));
		Assert.Equal(600, game.Currency.GetCurrency(CurrencyType.Premium).Balance);
		Assert.Equal(0, game.Transactions.GetWithdrawableCurrency(new DateTime(2026, 12, 2, 20, 0, 0), CurrencyType.Premium));
		Assert.Equal(2400, game.Transactions.GetWithdrawableCurrency(new DateTime(2027, 1, 1), CurrencyType.Premium));
		Assert.Equal(0, pack.GetTrustFund(CurrencyType.Premium).Withdrawn);
	}
}
