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
using Xunit;

// The game's SaveGame needs the whole game to build; these tests run the save framework through a
// save type of the same shape (game data, transactions, promo codes) over the game's own data classes.
[Serializable]
public class SavingTestGameData : GameDataBase
{
	public StatsData Stats = new StatsData();
	public AchievementsData Achievements = new AchievementsData();
}

[Serializable]
public class SavingTestMainData : MainDataBase<SavingTestGameData, MergedTransactionDataBase>
{
	public SavingTestMainData(SerializationInfo info, StreamingContext context) : base(info, context) { }
	public SavingTestMainData(SavingTestSaveGame game, Metadata meta) : base(game.Identity, meta, game.GameData, game.Transactions) { }
}

public class SavingTestPromoCodes : PromoCodeRedeemer
{
	protected override string PromoCodeURLPrefix { get { return "test://codes?"; } }
	protected override void ClaimPromoCodes() { }
	protected override void DisplayErrorMesssage(PromoCodeResult result) { }
}

public class SavingTestSaveGame : SaveGameBase<SavingTestMainData, SavingTestGameData, MergedTransactionDataBase, SavingTestPromoCodes>
{
	public SavingTestSaveGame(SavingTestMainData data) : base(data) { }
	public SavingTestSaveGame() : base(new SavingTestGameData(), new IdentityData(), new MergedTransactionDataBase()) { }
}

public class SavingTestSaveManager : SaveManager<SavingTestMainData, SavingTestSaveGame, SavingTestGameData, MergedTransactionDataBase, SavingTestPromoCodes>
{
	public string ConflictKey;
	public SavingTestSaveManager() : base(false, 2, 1) { }
	protected override SavingTestSaveGame CreateNewSaveGame() { return new SavingTestSaveGame(); }
	protected override SavingTestMainData CreateDataFromSaveGame(SavingTestSaveGame game, Metadata meta) { return new SavingTestMainData(game, meta); }
	protected override SavingTestSaveGame CreateSaveGameFromData(SavingTestMainData data) { return new SavingTestSaveGame(data); }
	protected override bool ConflictResolutionRequiresUserAction(SavingTestMainData local, SavingTestMainData remote) { return local.GameData.DiffersFrom(remote.GameData); }
	protected override void PresentConflictToUser(SavingTestMainData local, SavingTestMainData remote, string key) { ConflictKey = key; }
	protected override bool IsNonmergeableDataTrivial(SavingTestMainData data) { return !data.GameData.HasNontrivialData(); }
	protected override bool ShouldReplaceCurrentGameWithGame(SavingTestSaveGame current, SavingTestSaveGame game) { return game.GameData.DiffersFrom(current.GameData); }
}

public class SavingTests : IDisposable
{
	const string Config = @"{""inventory"": [{""id"": ""Sled1""}, {""id"": ""Snowglobe""}],
		""store"": [{""type"": ""bundle"", ""id"": ""Sled1"", ""price"": ""¢1000"", ""contents"": {""Sled1"": 1}}],
		""universalCodes"": [{""id"": ""WELCOME"", ""start"": ""2020-01-01T00:00:00Z"", ""end"": ""2099-12-31T23:59:59Z"", ""contents"": {""prm"": 500, ""Snowglobe"": 2}},
			{""id"": ""OLD"", ""start"": ""2016-01-01T00:00:00Z"", ""end"": ""2016-03-31T23:59:59Z"", ""contents"": {""prm"": 500}}]}";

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
		ConfigurationFile.Instance = new ConfigurationFile(JSONObject.Parse(Config).ToDictionary());
	}

	public void Dispose()
	{
		ForgetDataFolder();
	}

	// J12: a new save is written at start-up; coins earned and spent, an item bought and a stat
	// change are read back the same by the next start in the same data folder.
	[Fact]
	public void ChangesAreReadBackAfterARestart()
	{
		SavingTestSaveManager manager = new SavingTestSaveManager();
		Assert.True(File.Exists(SaveFile));

		SavingTestSaveGame game = manager.CurrentSaveGame;
		Currency coins = game.Currency.GetCurrency(CurrencyType.Premium);
		coins.AwardInGame(1500, "collectInGame");
		Assert.True(coins.Spend(200, "gasMulligan"));
		ConfigurationFile.Instance.Store.Get("Sled1").Purchase(game, "test");
		game.GameData.Stats.CoinsCollected += 42;
		game.GameData.Achievements.Achieve(3);
		Assert.Equal(AbstractSaveManager.SaveResult.Success, manager.SaveData(false));
		Assert.Equal(AbstractSaveManager.SaveResult.NotRequired, manager.SaveData(false));

		SavingTestSaveGame loaded = new SavingTestSaveManager().CurrentSaveGame;
		Assert.NotSame(game, loaded);
		Assert.Equal(300, loaded.Currency.GetCurrency(CurrencyType.Premium).Balance);
		Assert.Equal(1, loaded.Inventory["Sled1"]);
		Assert.Equal(42, loaded.GameData.Stats.CoinsCollected);
		Assert.Equal(1, loaded.GameData.Achievements.GetUnlockedCount(3));
		Assert.False(loaded.GameData.DiffersFrom(game.GameData));
	}

	// J12: recovery data whose progress differs from the local game's is put to the player; the
	// recovered game, once chosen, is kept after a restart. Other accounts' and unreadable data
	// are refused.
	[Fact]
	public void ConflictingRecoveryDataIsPutToThePlayer()
	{
		SavingTestSaveManager manager = new SavingTestSaveManager();
		manager.CurrentSaveGame.GameData.Stats.GamesPlayedCount = 7;
		manager.SaveData(false);
		string recovered = File.ReadAllText(SaveFile);
		manager.CurrentSaveGame.GameData.Stats.GamesPlayedCount = 2;
		manager.SaveData(false);

		Assert.Equal(ErrorCode.NoError, manager.LoadRecoveryData(recovered, false).Code);
		Assert.NotNull(manager.ConflictKey);
		Assert.Equal(2, manager.CurrentSaveGame.GameData.Stats.GamesPlayedCount);
		manager.ResolveConflict(manager.ConflictKey, ConflictResolution.RemoteResolution);
		Assert.Equal(7, manager.CurrentSaveGame.GameData.Stats.GamesPlayedCount);
		Assert.Equal(7, new SavingTestSaveManager().CurrentSaveGame.GameData.Stats.GamesPlayedCount);

		Assert.Equal(ErrorCode.CorruptData, manager.LoadRecoveryData("not a save", false).Code);
		manager.CurrentSaveGame.Identity.ID = "someone";
		manager.SaveData(false);
		string theirs = File.ReadAllText(SaveFile);
		manager.SignOutAndResetGame();
		Assert.Equal(ErrorCode.InvalidUser, manager.LoadRecoveryData(theirs, false).Code);
	}

	// J13: a code in its date window (by server time) pays its contents once, when claimed; used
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

		SavingTestSaveGame game = new SavingTestSaveManager().CurrentSaveGame;
		PromoCodeResult result = PromoCodeResult.InvalidCode;
		game.PromoCodes.HandleCode("Welcome", r => result = r);
		Assert.Equal(PromoCodeResult.Success, result);
		Assert.Equal(0, game.Currency.GetCurrency(CurrencyType.Premium).Balance);
		game.Transactions.ClaimTransaction(game.Transactions.GetUnclaimedTransactions()[0]);
		Assert.Equal(500, game.Currency.GetCurrency(CurrencyType.Premium).Balance);
		Assert.Equal(2, game.Inventory["Snowglobe"]);

		game.PromoCodes.HandleCode("WELCOME", r => result = r);
		Assert.Equal(PromoCodeResult.AlreadyRedeemedLocally, result);
		game.PromoCodes.HandleCode("old", r => result = r);
		Assert.Equal(PromoCodeResult.Expired, result);
		Assert.Equal(500, game.Currency.GetCurrency(CurrencyType.Premium).Balance);
	}

	[Fact]
	public void SpendingMoreThanTheBalanceTakesNothing()
	{
		SavingTestSaveGame game = new SavingTestSaveGame();
		Currency coins = game.Currency.GetCurrency(CurrencyType.Premium);
		coins.AwardInGame(100, "gift");
		Assert.False(coins.Spend(150, "shop"));
		Assert.Equal(100, coins.Balance);
		ConfigurationFile.Instance.Store.Get("Sled1").Purchase(game, "shop");
		Assert.Equal(0, game.Inventory["Sled1"]);
		Assert.Equal(100, coins.Balance);
		Assert.True(coins.Spend(100, "shop"));
		Assert.Equal(0, coins.Balance);
	}

	// A trust fund pays its daily part on each calendar day from the purchase day; what was
	// withdrawn counts once, and the award it came from is not changed.
	[Fact]
	public void TrustFundPaysByDate()
	{
		SavingTestSaveGame game = new SavingTestSaveGame();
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
