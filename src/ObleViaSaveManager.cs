using Rebar.Saving;
using UnityEngine;
using Rebar.Sauron;
using Rebar.Util;
using UnityEngine.SceneManagement;
using TapjoyUnity;

/// <summary>
/// Game-specific save manager. It builds new save games, reloads the main scene after data changes,
/// and sends cloud conflicts and incompatible versions to a scene or to alerts.
/// </summary>
public class ObleViaSaveManager : SaveManager<MainData, SaveGame, GameData, MergedTransactionDataBase, ObleViaPromoCodeRedeemer>
{
    private const int ObleViaCurrentAppVersion = 10001;
    private const int ObleViaMinAppVersion = 10001;
    private const string PoolID = "YOUR_COGNITO_POOL_ID"; // Change this to the ID from your pool in Cognito!!!

    // notifications

    public const string ConflictSceneWillDisplayNotification = "SaveManagerConflictSceneWillDisplay";

    // singleton access
    public static new ObleViaSaveManager Instance
    {
        get
        {
            return (ObleViaSaveManager)SaveManager<MainData, SaveGame, GameData, MergedTransactionDataBase, ObleViaPromoCodeRedeemer>.Instance;
        }
    }

    public ObleViaSaveManager(bool useCloudSave)
        : base(useCloudSave, ObleViaCurrentAppVersion, ObleViaMinAppVersion)
    {
        Aragog.Instance.OnResume += HandleOnResume;
        Tapjoy.OnGetCurrencyBalanceResponse += UpdateTapjoyCurrency;
    }

    // tapjoy currency

    private static SecureValue currentTapjoyValue = -1;

    /// <summary>
    /// The total is kept in a static so that a save game created or loaded later still receives it.
    /// Only the current game is updated here.
    /// </summary>
    public void UpdateTapjoyCurrency(string currencyName, int newTotalCurrency)
    {
        currentTapjoyValue = newTotalCurrency;

        // If there is a current save game, make sure it gets updated now.
        // We don't attempt to update a save game in memory and not current because
        // when a new game is loaded, it will get the updated value from here.
        SetTapjoyCurrencyInGame(CurrentSaveGame);
    }

    public int TapjoyCurrency
    {
        get { return currentTapjoyValue; }
    }

    /// <summary>
    /// Copies the stored Tapjoy total into the premium currency. Nothing is applied for a null game
    /// or while the value is still at its initial -1.
    /// </summary>
    private static void SetTapjoyCurrencyInGame(SaveGame game)
    {
        if (game != null && currentTapjoyValue >= 0)
        {
            game.Currency.GetCurrency(CurrencyType.Premium).UpdateTotalAwardedFromOffers(currentTapjoyValue);
        }
    }

    // lifecycle hooks

    protected override SaveGame CreateNewSaveGame()
    {
        // A new save owns the catalog's default items, so the catalog is loaded first.
        _ = Catalog.Instance;
        GameData gameData = new GameData();
        PreferencesData prefData = new PreferencesData();
        IdentityData identity = new IdentityData();
        MergedTransactionDataBase transactions = new MergedTransactionDataBase();

        SaveGame game = new SaveGame(
            game: gameData,
            prefs: prefData,
            ids: identity,
            transactions: transactions
        );

        // New games take the current offer-wall total right away, because UpdateTapjoyCurrency
        // only touches the game that is current at that moment.
        SetTapjoyCurrencyInGame(game);
        return game;
    }

    /// <summary>
    /// Runs after the save data has been replaced. The main scene is reloaded so that it rebuilds
    /// from the new CurrentSaveGame, which is handed over through the "MainSceneLoaded" hook.
    /// </summary>
    protected override void DataDidReload()
    {
        // need to reload the main scene after the save has been loaded
        SceneLoadHelper.RunOnLoad("MainSceneLoaded", CurrentSaveGame);
        SceneManager.LoadScene("MainScene");
    }

    protected override void DidLoadGame()
    {
        // need to make sure on login we update the tapjoy currency since it may have changed while we were logged out
        SetTapjoyCurrencyInGame(CurrentSaveGame);
    }

    /// <summary>
    /// Resumes the timer paused in WillSaveForPause. The pause only happens when a save exists, so
    /// the resume is guarded the same way.
    /// </summary>
    private void HandleOnResume()
    {
        // this is the case that we save before the saveGame is loaded, in which case the program will crash.
        if (CurrentSaveGame != null)
        {
            CurrentSaveGame.GameTimer.Resume();
        }
        // The balance is requested even with no save loaded. A game loaded later picks up the
        // stored total in DidLoadGame.
        Tapjoy.GetCurrencyBalance();
    }

    protected override void WillSaveForPause()
    {
        if (CurrentSaveGame != null)
        {
            CurrentSaveGame.GameTimer.Pause();
            // A session is counted at every pause save, so each time the app goes to the
            // background ends one session.
            CurrentSaveGame.Stats.Data.SessionCount++;
        }
    }

    protected override void DisplayMessage(Message message, params object[] formatArguments)
    {
        if (message == Message.RestoreLoginError)
        {
            // A restore-login error starts the Facebook sign-in flow instead of showing a plain
            // alert.
            FacebookSigninErrorFlow flow = new FacebookSigninErrorFlow(CurrentSaveGame, false, MessageQueue.GameMessages, null);
            flow.StartFlow();
        }
        else
        {
            MessageQueue.SystemMessages.QueueAlert(GetMessage(message, formatArguments), GetMessageTitle(message, formatArguments), null, "OK");
        }
    }

    // Conflict resolution

    protected override bool ConflictResolutionRequiresUserAction(MainData local, MainData remote)
    {
        // Only GameData is compared, so differences in preferences or transactions alone never ask
        // the player to choose.
        return local.GameData.DiffersFrom(remote.GameData);
    }

    protected override void PresentConflictToUser(MainData local, MainData remote, string resolutionKey)
    {
        // Posted before the scene switch so listeners hear about it while the current scene is
        // still loaded.
        NotificationCenter.DefaultCenter.PostNotification(ConflictSceneWillDisplayNotification, this);
        // No save game is passed. The conflict scene gets both versions and the resolution key
        // through its settings.
        SceneLoadHelper.RunOnLoad("ConflictSceneLoaded", (SaveGame)null, ConflictSceneController.Settings(local, remote, resolutionKey));
        SceneManager.LoadScene("ConflictScene");
    }

    // Save game compatibility

    protected override void ReportIncompatibleVersion(Message message, params object[] formatArguments)
    {
        // Two alerts are queued. The first one opens the store. The second one only offers Quit.
        MessageQueue.SystemMessages.QueueAlert(
            GetMessage(message, formatArguments), GetMessageTitle(message, formatArguments),
            (r) =>
            {
                AppStoreExtensions.OpenStore(Sauron.Instance.GetAppInstanceManager().AppVariation.Store);
            },
            "OK"
        );

        MessageQueue.SystemMessages.QueueAlert(
            "Please Upgrade to Continue.", "Unsafe to Load Data",
            (r) =>
            {
                Application.Quit();
            },
            "Quit"
        );
    }

    protected override bool IsNonmergeableDataTrivial(MainData data)
    {
        return !data.GameData.HasNontrivialData();
    }
    protected override bool ShouldReplaceCurrentGameWithGame(SaveGame currentGame, SaveGame newGame)
    {
        // A game only replaces the current one when their GameData differs.
        return newGame.GameData.DiffersFrom(currentGame.GameData);
    }

    protected override MainData CreateDataFromSaveGame(SaveGame game, Metadata metadata)
    {
        return new MainData(game, metadata);
    }

    protected override SaveGame CreateSaveGameFromData(MainData data)
    {
        return new SaveGame(data);
    }
}
