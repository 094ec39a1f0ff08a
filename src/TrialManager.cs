/*
 * Schedules free gear trials by counting games played. Show sets the games-played count at which
 * the next trial is offered, and Start sets the count at which the current trial expires. GearID,
 * InProgress and Expiring compare the saved games-played total against that expiry count. End
 * clears the trial gear through Prefs and zeroes the expiry count.
 */
using System.Collections.Generic;
using ProtoBuf;

using Rebar.Util;
using Rebar.Config;

public class TrialManager
{
	private ScheduleData scheduleData;
	private StatsData statsData;
	private PreferencesData preferencesData;
	private Prefs prefs;
    private SaveGame SaveGame;

	private const int DefaultDuration = 3;
	private static readonly List<int> DefaultTimings = new List<int> { 10, 15, 20, 25 };

	public TrialManager(SaveGame saveGame)
    {
		scheduleData = saveGame.GameData.ScheduleData;
		statsData = saveGame.GameData.Stats;
		preferencesData = saveGame.PreferencesData;
		prefs = saveGame.Prefs;
        SaveGame = saveGame;
	}

	public string GearID
	{
		get
		{
			// Once the games-played count passes the expiry count, the stored trial gear reads as
			// null even though it is still saved.
			if (statsData.GamesPlayedCount > scheduleData.ExpireTrialGameCount)
			{
				return null;
			}

			return preferencesData.InternalTrialGearID;
		}

		set { preferencesData.InternalTrialGearID = value; }
	}

	public bool Ready()
	{
		return (statsData.GamesPlayedCount >= scheduleData.NextTrialGameCount) && SaveGame.Tutorials.HasSeenTutorial(Tutorial.SignIn);
	}

	public bool InProgress()
	{
		// The trial is in progress while fewer games have been played than the expiry count; on
		// the expiry game itself Expiring is true instead.
		return statsData.GamesPlayedCount < scheduleData.ExpireTrialGameCount;
	}

	public bool Expiring()
	{
		return statsData.GamesPlayedCount == scheduleData.ExpireTrialGameCount;
	}

	public void Show()
	{
        EvaluatorVariables variables = new EvaluatorVariables();
        SaveGame.AddToContext(variables);
        // The catalog value can depend on the save's context variables; the random default is
        // drawn from the list every time. With 40 games played and a timing of 15, the next trial
        // is ready at 55.
        int timing = Catalog.Instance.GetIntValue("FreeTrial.GamesBetweenTrials", variables, CollectionUtil.RandomElement(DefaultTimings));
		scheduleData.NextTrialGameCount = statsData.GamesPlayedCount + timing;
	}

	public void Start()
	{
        EvaluatorVariables variables = new EvaluatorVariables();
        SaveGame.AddToContext(variables);
        // With 12 games played and the default duration of 3, the expiry count becomes 15.
        scheduleData.ExpireTrialGameCount = statsData.GamesPlayedCount + Catalog.Instance.GetIntValue("FreeTrial.Duration", variables, DefaultDuration);
	}

	public void End()
	{
		if (InProgress() || Expiring())
		{
			// The trial gear is cleared while InProgress or Expiring still holds, so Prefs swaps
			// the gear overrides before the expiry count is zeroed.
			prefs.SetCurrentGear(null, true);
			scheduleData.ExpireTrialGameCount = 0;
		}
	}
}
