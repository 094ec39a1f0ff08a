/*
 * Exposes save-game statistics to an expression evaluator as named variables, in two scopes. The
 * instance constructor fills GlobalContext with lifetime totals from SaveGame.Stats.Data, and
 * LocalContext with the same names bound to per-run counters on SaveGame.Stats. Most values are
 * registered as lambdas, so each lookup reads the stat as it is at that moment rather than a
 * snapshot. The static constructor registers each name once on the shared
 * EvaluatorVariables.Instance, forwarding to the GlobalContext of whatever save game the
 * evaluation context supplies. A name is reachable through the shared instance only if it also
 * appears in the static list.
 */
using System;
using System.Linq;
using Rebar.Util;
using Rebar.Saving;

public class GameVariableManager
{
	/// <summary>
	/// The lambdas below read this field when they are evaluated, not when they are registered.
	/// </summary>
	private SaveGame SaveGame;

	/// <summary>
	/// Lifetime totals; this is the scope the shared static registration forwards to.
	/// </summary>
	public EvaluatorVariables GlobalContext;
	/// <summary>
	/// Per-run values under the same names, so one expression can be evaluated against either
	/// scope.
	/// </summary>
	public EvaluatorVariables LocalContext;

	public GameVariableManager(SaveGame saveGame)
	{
		SaveGame = saveGame;

		GlobalContext = new EvaluatorVariables();

		GlobalContext.SetVariable("SnowmanDeaths", () => SaveGame.Stats.Data.SnowmenDestroyed);
		GlobalContext.SetVariable("ScarecrowDeaths", () => SaveGame.Stats.Data.ScarecrowsDestroyed);
		GlobalContext.SetVariable("HayBalesDestroyed", () => SaveGame.Stats.Data.HayBalesDestroyed);
		GlobalContext.SetVariable("BarrelsDestroyed", () => SaveGame.Stats.Data.BarrelsDestroyed);
		GlobalContext.SetVariable("BerryBushDestroyed", () => SaveGame.Stats.Data.BerryBushesDestroyed);
		GlobalContext.SetVariable("LogStacksDestroyed", () => SaveGame.Stats.Data.LogStacksDestroyed);
		GlobalContext.SetVariable("PumpkinsDestroyed", () => SaveGame.Stats.Data.PumpkinsDestroyed);

		GlobalContext.SetVariable("SnowmanHeadCarryDistance", () => SaveGame.Stats.Data.SnowmanHeadCarryDistance);
		GlobalContext.SetVariable("ScarecrowHeadCarryDistance", () => SaveGame.Stats.Data.ScarecrowHeadCarryDistance);


		GlobalContext.SetVariable("Hangtime", () => SaveGame.Stats.Data.Hangtime);
		GlobalContext.SetVariable("Distance", () => SaveGame.Stats.Data.Distance);
		GlobalContext.SetVariable("DistanceX", () => SaveGame.Stats.Data.DistanceX);
		// Float division scales the distance to thousands, e.g. a DistanceX of 2500 gives 2.5.
		GlobalContext.SetVariable("ThousandDistanceX", () => SaveGame.Stats.Data.DistanceX / 1000.0f);
		GlobalContext.SetVariable("SlideDistance", () => SaveGame.Stats.Data.SlideDistance);
		GlobalContext.SetVariable("TrickCount", () => SaveGame.Stats.Data.TrickCount);
		GlobalContext.SetVariable("TrickCoins", () => SaveGame.Stats.Data.TrickCoins);
		GlobalContext.SetVariable("CoinsCollected", () => SaveGame.Stats.Data.CoinsCollected);
		GlobalContext.SetVariable("GoatsCollected", () => SaveGame.Stats.Data.GoatsCollected);


		// Sum of both record kinds, e.g. 3 personal plus 2 friend breaks gives 5.
		GlobalContext.SetVariable("RecordsBroken", () => SaveGame.Stats.Data.PersonalRecordBreaks + SaveGame.Stats.Data.FriendRecordBreaks);
		GlobalContext.SetVariable("PersonalRecordsBroken", () => SaveGame.Stats.Data.PersonalRecordBreaks);
		GlobalContext.SetVariable("FriendRecordsBroken", () => SaveGame.Stats.Data.FriendRecordBreaks);

		GlobalContext.SetVariable("Pitfalls", () => SaveGame.Stats.Data.PitFalls);

		GlobalContext.SetVariable("BossCollectibles", () => SaveGame.Stats.Data.BossCollectibles);

		// These two read the number of entries in a collection rather than a stored counter.
		GlobalContext.SetVariable("CharactersWithTricks", () => SaveGame.Stats.Data.CharactersWithTricks.Count);
		GlobalContext.SetVariable("SledSkinsUsed", () => SaveGame.Stats.Data.SledSkinsUsed.Count);

		GlobalContext.SetVariable("GamesPlayed", () => SaveGame.Stats.Data.GamesPlayedCount);


		GlobalContext.SetVariable("FuelCans", () => SaveGame.Stats.Data.FuelCans);

		GlobalContext.SetVariable("HayBalesAvoided", () => SaveGame.Stats.Data.HayBalesAvoided);
		GlobalContext.SetVariable("BarrelsAvoided", () => SaveGame.Stats.Data.BarrelsAvoided);
		GlobalContext.SetVariable("SnowmenAvoided", () => SaveGame.Stats.Data.SnowmenAvoided);
		GlobalContext.SetVariable("ScarecrowsAvoided", () => SaveGame.Stats.Data.ScarecrowsAvoided);
		GlobalContext.SetVariable("HayBaleStacksAvoided", () => SaveGame.Stats.Data.HayBaleStacksAvoided);
		GlobalContext.SetVariable("CampfiresAvoided", () => SaveGame.Stats.Data.CampfiresAvoided);
		GlobalContext.SetVariable("SpringyTreeTrapsAvoided", () => SaveGame.Stats.Data.SpringyTreeTrapsAvoided);
		GlobalContext.SetVariable("VolcanoesAvoided", () => SaveGame.Stats.Data.VolcanoesAvoided);

		GlobalContext.SetVariable("AvoidGeyser", () => SaveGame.Stats.Data.GeysersAvoided);
		GlobalContext.SetVariable("UseGeyser", () => SaveGame.Stats.Data.GeysersUsed);

		GlobalContext.SetVariable("LakesCrossed", () => SaveGame.Stats.Data.LakesCrossed);
		GlobalContext.SetVariable("IcebergsCrossed", () => SaveGame.Stats.Data.IcebergsCrossed);
		GlobalContext.SetVariable("RocksRidden", () => SaveGame.Stats.Data.RocksRidden);

		GlobalContext.SetVariable("ConsecutiveTrickDays", () => SaveGame.Stats.Data.ConsecutiveTrickDays);

		// Built with the same names as GlobalContext; the per-run values come from the Local
		// members of Stats instead of Stats.Data.
		LocalContext = new EvaluatorVariables();

		LocalContext.SetVariable("SnowmanDeaths", () => SaveGame.Stats.LocalSnowmenDestroyed);
		LocalContext.SetVariable("ScarecrowDeaths", () => SaveGame.Stats.LocalScarecrowsDestroyed);
		LocalContext.SetVariable("HayBalesDestroyed", () => SaveGame.Stats.LocalHayBalesDestroyed);
		LocalContext.SetVariable("BarrelsDestroyed", () => SaveGame.Stats.LocalBarrelsDestroyed);
		LocalContext.SetVariable("BerryBushDestroyed", () => SaveGame.Stats.LocalBerryBushesDestroyed);
		LocalContext.SetVariable("LogStacksDestroyed", () => SaveGame.Stats.LocalLogStacksDestroyed);
		LocalContext.SetVariable("PumpkinsDestroyed", () => SaveGame.Stats.LocalPumpkinsDestroyed);

		LocalContext.SetVariable("SnowmanHeadCarryDistance", () => SaveGame.Stats.LocalSnowmanHeadCarryDistance);
		LocalContext.SetVariable("ScarecrowHeadCarryDistance", () => SaveGame.Stats.LocalScarecrowHeadCarryDistance);


		LocalContext.SetVariable("Hangtime", () => SaveGame.Stats.LocalHangtime);
		LocalContext.SetVariable("Distance", () => SaveGame.Stats.LocalDistance);
		LocalContext.SetVariable("DistanceX", () => SaveGame.Stats.LocalDistanceX);
		// Same scaling as the global entry, applied to this run's distance.
		LocalContext.SetVariable("ThousandDistanceX", () => SaveGame.Stats.LocalDistanceX / 1000.0f);
		LocalContext.SetVariable("SlideDistance", () => SaveGame.Stats.LocalSlideDistance);
		LocalContext.SetVariable("TrickCount", () => SaveGame.Stats.LocalTrickCount);
		LocalContext.SetVariable("TrickCoins", () => SaveGame.Stats.LocalTrickCoins);
		LocalContext.SetVariable("CoinsCollected", () => SaveGame.Stats.LocalCoinsCollected);
		LocalContext.SetVariable("GoatsCollected", () => SaveGame.Stats.LocalGoatsCollected);
		

		LocalContext.SetVariable("RecordsBroken", () => SaveGame.Stats.LocalPersonalRecordBreaks + SaveGame.Stats.LocalFriendRecordBreaks);
		LocalContext.SetVariable("PersonalRecordsBroken", () => SaveGame.Stats.LocalPersonalRecordBreaks);
		LocalContext.SetVariable("FriendRecordsBroken", () => SaveGame.Stats.LocalFriendRecordBreaks);

		LocalContext.SetVariable("Pitfalls", () => SaveGame.Stats.LocalPitFalls);

		LocalContext.SetVariable("BossCollectibles", () => SaveGame.Stats.LocalBossCollectibles);

		// Parsed as (performed before || no tricks this run) ? 0 : 1, so the value is 1 only when
		// this run has at least one trick and the character had not performed one before. For
		// example, false with LocalTrickCount 3 gives 1, while false with LocalTrickCount 0 gives
		// 0.
		LocalContext.SetVariable("CharactersWithTricks", () => SaveGame.Stats.CharacterHasPerformedTrickBefore || SaveGame.Stats.LocalTrickCount <= 0 ? 0.0f : 1.0f);
		// 1 when this run used a new skin, else 0, matching the global count of skins used.
		LocalContext.SetVariable("SledSkinsUsed", () => !SaveGame.Stats.IsNewSkin ? 0.0f : 1.0f);

		// A fixed value rather than a lambda: the current run always counts as one game.
		LocalContext.SetVariable("GamesPlayed", 1.0f);

		LocalContext.SetVariable("FuelCans", () => SaveGame.Stats.LocalFuelCans);

		LocalContext.SetVariable("HayBalesAvoided", () => SaveGame.Stats.LocalHayBalesAvoided);
		LocalContext.SetVariable("BarrelsAvoided", () => SaveGame.Stats.LocalBarrelsAvoided);
		LocalContext.SetVariable("SnowmenAvoided", () => SaveGame.Stats.LocalSnowmenAvoided);
		LocalContext.SetVariable("ScarecrowsAvoided", () => SaveGame.Stats.LocalScarecrowsAvoided);
		LocalContext.SetVariable("HayBaleStacksAvoided", () => SaveGame.Stats.LocalHayBaleStacksAvoided);
		LocalContext.SetVariable("CampfiresAvoided", () => SaveGame.Stats.LocalCampfiresAvoided);
		LocalContext.SetVariable("SpringyTreeTrapsAvoided", () => SaveGame.Stats.LocalSpringyTreeTrapsAvoided);
		LocalContext.SetVariable("VolcanoesAvoided", () => SaveGame.Stats.LocalVolcanoesAvoided);

		LocalContext.SetVariable("AvoidGeyser", () => SaveGame.Stats.LocalGeysersAvoided);
		LocalContext.SetVariable("UseGeyser", () => SaveGame.Stats.LocalGeysersUsed);

		LocalContext.SetVariable("LakesCrossed", () => SaveGame.Stats.LocalLakesCrossed);
		LocalContext.SetVariable("IcebergsCrossed", () => SaveGame.Stats.LocalIcebergsCrossed);
		LocalContext.SetVariable("RocksRidden", () => SaveGame.Stats.LocalRocksRidden);

		LocalContext.SetVariable("ConsecutiveTrickDays", () => SaveGame.Stats.LocalConsecutiveTrickDays);


	}



	/// <summary>
	/// Runs once, before the type is first used, and registers forwarding entries on the shared
	/// evaluator.
	/// </summary>
	static GameVariableManager()
	{
		// Must list every name set on GlobalContext; a name left out here can only be read through
		// a GameVariableManager instance directly.
		string[] variables = new string[]{ 
"SnowmanDeaths",
"ScarecrowDeaths",
"HayBalesDestroyed",
"BarrelsDestroyed",
"BerryBushDestroyed",
"LogStacksDestroyed",
"PumpkinsDestroyed",
"SnowmanHeadCarryDistance",
"ScarecrowHeadCarryDistance",
"Hangtime",
"Distance",
"DistanceX",
"ThousandDistanceX",
"SlideDistance",
"TrickCount",
"TrickCoins",
"CoinsCollected",
"GoatsCollected",
"RecordsBroken",
"PersonalRecordsBroken",
"FriendRecordsBroken",
"Pitfalls",
"BossCollectibles",
"CharactersWithTricks",
"SledSkinsUsed",
"GamesPlayed",
"FuelCans",
"HayBalesAvoided",
"BarrelsAvoided",
"SnowmenAvoided",
"ScarecrowsAvoided",
"HayBaleStacksAvoided",
"CampfiresAvoided",
"SpringyTreeTrapsAvoided",
"VolcanoesAvoided",
"AvoidGeyser",
"UseGeyser",
"LakesCrossed",
"IcebergsCrossed",
"RocksRidden",
"ConsecutiveTrickDays"

		};

		foreach (string variable in variables)
		{
			AddGlobalVariable(variable);
		}

	}

	/// <summary>
	/// Each call's lambda captures its own variableName, so every registered entry looks up only
	/// its own name.
	/// </summary>
	static void AddGlobalVariable(string variableName)
	{
		// The context is received by reference and passed through unchanged, so the global lookup
		// sees the same evaluation context.
		EvaluatorVariables.Instance.SetVariable(variableName, (ref EvaluatorVariables context) =>
		{
			// The save game is resolved from the context on every evaluation, so one static
			// registration serves whichever save game is being evaluated.
			SaveGame saveGame = context.GetSaveGame();
			// Always reads the global scope; the shared registration never reaches LocalContext.
			return saveGame.Variables.GlobalContext.GetValue(variableName, ref context);
		});
	}


}
