/*
 * Save object that extends the library save base with preferences and a set of per-save managers,
 * each constructed with a reference to this save. Both constructors build the managers in the same
 * order, and some depend on fields set earlier: Prefs needs PreferencesData, and TrialManager
 * reads Prefs. BecomeCurrentGame and ResignCurrentGame forward to the managers when this save
 * becomes or stops being the active one. Validation, the nontrivial-data check and difference
 * collection are extended to cover the preferences.
 */
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;
using Rebar;
using Rebar.Config;
using Rebar.Economy;
using Rebar.Util;

public class SaveGame : Rebar.Saving.SaveGameBase<MainData, GameData, Rebar.Saving.MergedTransactionDataBase, ObleViaPromoCodeRedeemer>
{
    public readonly PreferencesData PreferencesData;
    public readonly Stats Stats;
    public readonly Prefs Prefs;
    public readonly GameAchievements Achievements;
    public readonly GameQuests Quests;
    public readonly GameTimer GameTimer;
    public readonly GiftManager Gifts;
    public readonly TrialManager Trial;
    public readonly BoostManager Boost;
    public readonly ChallengeManager Challenges;
    public readonly LocationManager LocationDatas;
    public readonly TutorialManager Tutorials;
    public readonly ValueOverrideManager ValueOverrideManager;
    public readonly GameVariableManager Variables;

    public SaveGame(MainData data)
        : base(data)
    {
		// Stats is built before PreferencesData is assigned; its constructor only stores the save
		// reference.
		Stats = new Stats(this);
        PreferencesData = data.PreferencesData;
        // Prefs must follow the PreferencesData assignment because its notification manager reads
        // the preference lists at construction.
        Prefs = new Prefs(this);
        Achievements = new GameAchievements(this);
        Quests = new GameQuests(this);
        GameTimer = new GameTimer(this);
        Gifts = new GiftManager(this);
        // TrialManager captures Prefs, game data and preference data at construction, so it has to
        // come after Prefs.
        Trial = new TrialManager(this);
        Boost = new BoostManager(this);
        Challenges = new ChallengeManager(this);
        LocationDatas = new LocationManager(this);
        Tutorials = new TutorialManager(this);
        ValueOverrideManager = new ValueOverrideManager(this);
        Variables = new GameVariableManager(this);
        // The other constructor does not set LastSaveData.
        LastSaveData = data;
    }

    /// <summary>
    /// Builds a save from separate game, preference, identity and transaction parts; the manager
    /// order matches the first constructor.
    /// </summary>
    public SaveGame(GameData game, PreferencesData prefs, Rebar.Saving.IdentityData ids, Rebar.Saving.MergedTransactionDataBase transactions)
        : base(game, ids, transactions)
    {
        Stats = new Stats(this);
        PreferencesData = prefs;
        Prefs = new Prefs(this);
        Achievements = new GameAchievements(this);
        Quests = new GameQuests(this);
        GameTimer = new GameTimer(this);
        Gifts = new GiftManager(this);
        Trial = new TrialManager(this);
        Boost = new BoostManager(this);
        Challenges = new ChallengeManager(this);
        LocationDatas = new LocationManager(this);
        Tutorials = new TutorialManager(this);
        ValueOverrideManager = new ValueOverrideManager(this);
        Variables = new GameVariableManager(this);
    }

    public override void BecomeCurrentGame()
    {
        // Prefs registers the current gear's overrides before the override manager runs its own
        // BecomeCurrentGame, and before Gear.RefreshContext receives the effective gear, which can
        // be trial gear.
        Prefs.BecomeCurrentGame();
        ValueOverrideManager.BecomeCurrentGame();
        Gear.RefreshContext(Prefs.CurrentGear);
        Achievements.BecomeCurrentGame();
        Quests.BecomeCurrentGame();
    }

    public override void ResignCurrentGame()
    {
        ValueOverrideManager.ResignCurrentGame();
        Quests.ResignCurrentGame();
    }

    public override bool Validate()
    {
        // The save is valid only when both the base data and the preferences validate.
        return base.Validate() && PreferencesData.Validate();
    }

    public override bool HasNontrivialData()
    {
        // Either the base data or the preferences being nontrivial makes this return true.
        return base.HasNontrivialData() || PreferencesData.HasNontrivialData();
    }

    public override void CollectDifferences(Rebar.Saving.SaveGameBase<MainData, GameData, Rebar.Saving.MergedTransactionDataBase, ObleViaPromoCodeRedeemer> originalGame, List<Rebar.Saving.Difference> differences, Rebar.Saving.CollectDifferencesContext context)
    {
        base.CollectDifferences(originalGame, differences, context);
        // Casts originalGame to SaveGame to compare preferences, so the original must be this
        // type; preference differences are recorded under the "PreferencesData" label.
        PreferencesData.CollectDifferences(((SaveGame)originalGame).PreferencesData, differences, "PreferencesData", context);
    }
}
