/*
 * Counts gameplay events for a save in two layers: lifetime totals in the persisted StatsData, and
 * per-run Local fields on this object. Each increment method adds to its Local field even during
 * the tutorial. Outside the tutorial it also adds to the saved total and, for many stats, reports
 * a matching quest event to Game.Quests. ClearRunStats zeroes the Local fields between runs by
 * reflection. IncrementGamesPlayed also keeps day, week and month play counters, and
 * IncrementTrickCount keeps a streak of consecutive trick days; both compare local calendar dates
 * against saved anchor dates.
 */
using System;
using UnityEngine;
using System.Reflection;
using System.Globalization;
using Rebar;
using Rebar.Util;

public class Stats
{
	private readonly SaveGame Game;

	public Stats(SaveGame game)
	{
		Game = game;
	}

	public StatsData Data { get { return Game.GameData.Stats; } }

	/// <summary>
	/// Creates and stores an empty LocationStats the first time a level is seen, so callers can
	/// increment it directly.
	/// </summary>
	public LocationStats CurrentLocationStats
	{
		get
		{
			var levelName = Game.PreferencesData.CurrentLevel;
			LocationStats stats;
			if (!Data.StatsPerLocation.TryGetValue(levelName, out stats))
			{
				Data.StatsPerLocation[levelName] = stats = new LocationStats();
			}

			return stats;
		}
	}

	/// <summary>
	/// Per-run counters. Every public field whose name starts with "Local" is zeroed by
	/// ClearRunStats, so a new run counter needs that prefix to be reset.
	/// </summary>
	public int LocalSnowmenDestroyed, LocalScarecrowsDestroyed, LocalHayBalesDestroyed, LocalBarrelsDestroyed,
		LocalBerryBushesDestroyed, LocalLogStacksDestroyed, LocalPumpkinsDestroyed;
    public float LocalSnowmanHeadCarryDistance, LocalScarecrowHeadCarryDistance;
	public float LocalHangtime, LocalDistance, LocalDistanceX;
    public int LocalTrickCount, LocalTrickCoins;
    public int LocalCoinsCollected, LocalGoatsCollected;
    public int LocalPersonalRecordBreaks, LocalFriendRecordBreaks;
    public int LocalPitFalls, LocalLavaDeaths, LocalWaterDeaths, LocalSlideDistance, LocalBossCollectibles, LocalFuelCans;
	public int LocalHayBalesAvoided, LocalBarrelsAvoided, LocalSnowmenAvoided, LocalScarecrowsAvoided, LocalHayBaleStacksAvoided,
		LocalCampfiresAvoided, LocalSpringyTreeTrapsAvoided, LocalVolcanoesAvoided, LocalGeysersAvoided;
    public int LocalGeysersUsed, LocalLakesCrossed, LocalIcebergsCrossed, LocalRocksRidden;
    public int LocalConsecutiveTrickDays;
    /// <summary>
    /// These flags lack the Local prefix, so ClearRunStats resets them by name.
    /// </summary>
    public bool CharacterHasPerformedTrickBefore;
    public bool IsNewSkin;
    public bool PlayingTutorial;

	/// <summary>
	/// Pattern shared by the increment methods: IncrementSnowmenDestroyed(2) during the tutorial
	/// raises LocalSnowmenDestroyed by 2 but leaves the saved total and quests unchanged.
	/// </summary>
	public void IncrementSnowmenDestroyed(int amount = 1)
	{
		if (!PlayingTutorial)
		{
			Data.SnowmenDestroyed += amount;
            Game.Quests.IncrementEvent(GameQuests.SnowmanDeaths, amount);
		}
        LocalSnowmenDestroyed += amount;
	}

	public void IncrementScarecrowsDestroyed(int amount = 1)
	{
		if (!PlayingTutorial)
		{
			Data.ScarecrowsDestroyed += amount;
            Game.Quests.IncrementEvent(GameQuests.ScarecrowDeaths, amount);
		}
        LocalScarecrowsDestroyed += amount;
	}

	public void IncrementHayBalesDestroyed(int amount = 1)
	{
		if (!PlayingTutorial)
		{
			Data.HayBalesDestroyed += amount;
            Game.Quests.IncrementEvent(GameQuests.HayBalesDestroyed, amount);
		}
        LocalHayBalesDestroyed += amount;
	}

	public void IncrementBarrelsDestroyed(int amount = 1)
	{
		if (!PlayingTutorial)
		{
			Data.BarrelsDestroyed += amount;
            Game.Quests.IncrementEvent(GameQuests.BarrelsDestroyed, amount);
		}
        LocalBarrelsDestroyed += amount;
	}

	public void IncrementBerryBushesDestroyed(int amount = 1)
	{
		if (!PlayingTutorial)
		{
			// Berry bushes, log stacks, pumpkins, distance, lava deaths, water deaths and boss
			// collectibles update the saved and run totals but report no quest event.
			Data.BerryBushesDestroyed += amount;
		}
        LocalBerryBushesDestroyed += amount;
	}

	public void IncrementLogStacksDestroyed(int amount = 1)
	{
		if (!PlayingTutorial)
		{
			Data.LogStacksDestroyed += amount;
		}
        LocalLogStacksDestroyed += amount;
	}

	public void IncrementPumpkinsDestroyed(int amount = 1)
	{
		if (!PlayingTutorial)
		{
			Data.PumpkinsDestroyed += amount;
		}
        LocalPumpkinsDestroyed += amount;
	}

	public void IncrementSnowmanHeadCarryDistance(float amount = 1)
	{
        if (!PlayingTutorial)
        {
            Data.SnowmanHeadCarryDistance += amount;
            // Each call reports only the whole part of amount to quests, so fractions are lost per
            // call: ten calls with 0.5 add 5 to the saved distance but 0 to the quest.
            Game.Quests.IncrementEvent(GameQuests.SnowmanHeadCarryDistance, (int)amount);
        }
        LocalSnowmanHeadCarryDistance += amount;
	}

    public void IncrementScarecrowHeadCarryDistance(float amount = 1)
    {
        if (!PlayingTutorial)
        {
            Data.ScarecrowHeadCarryDistance += amount;
            Game.Quests.IncrementEvent(GameQuests.ScarecrowHeadCarryDistance, (int)amount);
        }
        LocalScarecrowHeadCarryDistance += amount;
    }

    public void IncrementHangtime(float amount = 1)
	{
        if (!PlayingTutorial)
        {
            Data.Hangtime += amount;
            // Hangtime truncates per call the same way, unlike DistanceX, which carries its
            // fraction.
            Game.Quests.IncrementEvent(GameQuests.Hangtime, (int)amount);
        }
        LocalHangtime += amount;
	}

	public void IncrementDistance(float amount = 1)
	{
		if (!PlayingTutorial)
		{
			Data.Distance += amount;
		}
        LocalDistance += amount;
    }

    //Float to Int rounding causes skipping, so count partial distance even if it is less than 1
    float partialQuestDistanceXProgress = 0.0f;
	public void IncrementDistanceX(float amount = 1)
	{
        if (!PlayingTutorial)
        {
            Data.DistanceX += amount;

            partialQuestDistanceXProgress += amount;
            // Example: two calls with 0.6. The first sends 0 and keeps 0.6; the second reaches
            // 1.2, sends 1 and keeps about 0.2. IncrementEvent is called even when the whole part
            // is 0.
            int fullAmount = (int)partialQuestDistanceXProgress;
            Game.Quests.IncrementEvent(GameQuests.DistanceX, fullAmount);
            partialQuestDistanceXProgress -= fullAmount;
        }
        LocalDistanceX += amount;
	}

    public void IncrementGamesPlayed()
    {
        // Tutorial games are not counted anywhere, not even locally.
        if (PlayingTutorial)
        {
            return;
        }

        Game.Quests.IncrementEvent(GameQuests.GamesPlayed, 1);
        Data.GamesPlayedCount++;
        // CurrentLocationStats creates the level's entry if it is missing, so this cannot fail on
        // a new level.
        CurrentLocationStats.GamesPlayed++;
        
        // Determine periods through day/week/month tracking

        DateTime now = GameTime.Now;
        // GameTime.Now is turned into a local calendar date, so periods follow the device's local
        // day boundaries.
        DateTime localNow = now.ToLocalTime();
        DateTime today = localNow.Date;

        // DayOfWeek numbers Sunday as 0, so a Wednesday (3) steps back three days to that week's
        // Sunday.
        DateTime weekStart = today.AddDays(-(int)today.DayOfWeek); // Sunday
        
        GregorianCalendar c = new GregorianCalendar();
        int dayOfMonth = c.GetDayOfMonth(today);
        // For the 17th, stepping back 16 days gives the 1st of the month.
        DateTime monthStart = today.AddDays(-(dayOfMonth - 1));

        // last persisted values
        DateTime lastDay = Data.LastGamePlayedDay.AddHours(12).ToLocalTime().Date;
        // The week and month anchors are shifted by 5 and 25 days for the same purpose, then
        // snapped back to their Sunday and to the 1st.
        DateTime lastWeek = Data.LastGamePlayedWeek.AddDays(5).ToLocalTime().Date;
        // A year-1 date, such as a default DateTime, is not snapped to its Sunday, because
        // stepping back could go before the earliest date DateTime can hold.
        if (lastWeek.Year > 1)
            lastWeek = lastWeek.AddDays(-(int)lastWeek.DayOfWeek);
        DateTime lastMonth = Data.LastGamePlayedMonth.AddDays(25).ToLocalTime().Date;
        lastMonth = lastMonth.AddDays(-(c.GetDayOfMonth(lastMonth) - 1));

        // Any mismatch, including the very first counted game, zeroes the counter and stores the
        // new anchor.
        if (lastDay != today)
        {
            Data.GamesPlayedToday = 0;
            Data.LastGamePlayedDay = today;
        }

        if (lastWeek != weekStart)
        {
            Data.GamesPlayedThisWeek = 0;
            Data.LastGamePlayedWeek = weekStart;
        }

        if (lastMonth != monthStart)
        {
            Data.GamesPlayedThisMonth = 0;
            Data.LastGamePlayedMonth = monthStart;
        }

        // Update counters
        Data.GamesPlayedToday++;
        Data.GamesPlayedThisWeek++;
        Data.GamesPlayedThisMonth++;
    }

	public void IncrementTrickCount(int amount = 1)
	{
        // The run trick count rises even during the tutorial; the saved count, the quests and the
        // streak do not.
        LocalTrickCount += amount;
		if (!PlayingTutorial)
		{
            Game.Quests.IncrementEvent(GameQuests.TrickCount, amount);
			Data.TrickCount += amount;
        
            // Track consecutive days of tricks performed.
            DateTime now = GameTime.Now;
            DateTime localNow = now.ToLocalTime();
            DateTime today = localNow.Date;
            // Uses the same 12-hour shift as IncrementGamesPlayed, because LastTrickDate is stored
            // as a local midnight.
            DateTime lastTrickDate = Data.LastTrickDate.AddHours(12).ToLocalTime().Date;

            // First trick of the period
            if (today != lastTrickDate)
            {
                // Only the first trick of a new day changes the streak. A last trick day of Monday
                // and a today of Tuesday extends it; a gap of a day or more, or a clock set
                // backwards, restarts it at 1.
                DateTime nextTrickDay = lastTrickDate.AddDays(1);
                if (today == nextTrickDay)
                {
                    // The run streak counter moves in step with the saved one, but ClearRunStats
                    // zeroes it, so it can differ from the saved streak after a reset.
                    LocalConsecutiveTrickDays++;
                    Data.ConsecutiveTrickDays++;
                }
                else
                {
                    LocalConsecutiveTrickDays = 1;
                    Data.ConsecutiveTrickDays = 1;
                }

                // Only record the day, not the time - makes subsequent date comparisons easier.
                Data.LastTrickDate = today;
            }
        }
	}

	public void IncrementTrickCoins(int amount = 1)
	{
        if (!PlayingTutorial)
        {
            Data.TrickCoins += amount;
            Game.Quests.IncrementEvent(GameQuests.TrickCoins, amount);
        }
        LocalTrickCoins += amount;
    }

	public void IncrementCoinsCollected(int amount = 1)
	{
        if (!PlayingTutorial)
        {
            Data.CoinsCollected += amount;
            Game.Quests.IncrementEvent(GameQuests.CoinsCollected, amount);
        }
        LocalCoinsCollected += amount;
    }

	public void IncrementGoatsCollected(int amount = 1)
	{
		if (!PlayingTutorial)
		{
			Data.GoatsCollected += amount;
            Game.Quests.IncrementEvent(GameQuests.GoatsCollected, amount);
		}
        LocalGoatsCollected += amount;
    }

	public void IncrementPersonalRecordBreaks(int amount = 1)
	{
        if (!PlayingTutorial)
        {
            Data.PersonalRecordBreaks += amount;
            Game.Quests.IncrementEvent(GameQuests.PersonalRecordsBroken, amount);
        }
        LocalPersonalRecordBreaks += amount;
    }

	public void IncrementFriendRecordBreaks(int amount = 1)
	{
        if (!PlayingTutorial)
        {
            Data.FriendRecordBreaks += amount;
            Game.Quests.IncrementEvent(GameQuests.FriendRecordsBroken, amount);
        }
        LocalFriendRecordBreaks += amount;
    }

	public void IncrementPitFalls(int amount = 1)
	{
		if (!PlayingTutorial)
		{
			Data.PitFalls += amount;
            Game.Quests.IncrementEvent(GameQuests.Pitfalls, amount);
		}
        LocalPitFalls += amount;
	}

	public void IncrementLavaDeaths(int amount = 1)
	{
		if (!PlayingTutorial)
		{
			Data.LavaDeaths += amount;
		}
        LocalLavaDeaths += amount;
	}

	public void IncrementWaterDeaths(int amount = 1)
	{
		if (!PlayingTutorial)
		{
			Data.WaterDeaths += amount;
		}
        LocalWaterDeaths += amount;
	}

	/// <summary>
	/// Slide distance is counted in whole units, so callers round before calling.
	/// </summary>
	public void IncrementSlideDistance(int amount = 1)
	{
		if (!PlayingTutorial)
		{
			Data.SlideDistance += amount;
            Game.Quests.IncrementEvent(GameQuests.SlideDistance, amount);
		}
        LocalSlideDistance += amount;
	}

	public void IncrementBossCollectibles(int amount = 1)
	{
		if (!PlayingTutorial)
		{
			Data.BossCollectibles += amount;
		}
        LocalBossCollectibles += amount;
	}

	public void IncrementFuelCans(int amount = 1)
	{
		if (!PlayingTutorial)
		{
			Data.FuelCans += amount;
            Game.Quests.IncrementEvent(GameQuests.FuelCans, amount);
		}
        LocalFuelCans += amount;
	}

    /// <summary>
	/// Increment number of hay bales avoided. Should be called whenever a hay bale would hit the player.
	/// </summary>
	public void IncrementHayBalesAvoided(int amount = 1)
	{
		if (!PlayingTutorial)
		{
			Data.HayBalesAvoided += amount;
            Game.Quests.IncrementEvent(GameQuests.HayBalesAvoided, amount);
		}
        LocalHayBalesAvoided += amount;
	}

	public void IncrementBarrelsAvoided(int amount = 1)
	{
		if (!PlayingTutorial)
		{
			Data.BarrelsAvoided += amount;
            Game.Quests.IncrementEvent(GameQuests.BarrelsAvoided, amount);
		}
        LocalBarrelsAvoided += amount;
	}

	public void IncrementSnowmenAvoided(int amount = 1)
	{
		if (!PlayingTutorial)
		{
			Data.SnowmenAvoided += amount;
            Game.Quests.IncrementEvent(GameQuests.SnowmenAvoided, amount);
		}
        LocalSnowmenAvoided += amount;
	}

	public void IncrementScarecrowsAvoided(int amount = 1)
	{
		if (!PlayingTutorial)
		{
			Data.ScarecrowsAvoided += amount;
            Game.Quests.IncrementEvent(GameQuests.ScarecrowsAvoided, amount);
		}
        LocalScarecrowsAvoided += amount;
	}

	public void IncrementHayBaleStacksAvoided(int amount = 1)
	{
		if (!PlayingTutorial)
		{
			Data.HayBaleStacksAvoided += amount;
            Game.Quests.IncrementEvent(GameQuests.HayBaleStacksAvoided, amount);
		}
        LocalHayBaleStacksAvoided += amount;
	}

	public void IncrementCampfiresAvoided(int amount = 1)
	{
		if (!PlayingTutorial)
		{
			Data.CampfiresAvoided += amount;
            Game.Quests.IncrementEvent(GameQuests.CampfiresAvoided, amount);
		}
        LocalCampfiresAvoided += amount;
	}

	public void IncrementSpringyTreeTrapsAvoided(int amount = 1)
	{
		if (!PlayingTutorial)
		{
			Data.SpringyTreeTrapsAvoided += amount;
            Game.Quests.IncrementEvent(GameQuests.SpringyTreeTrapsAvoided, amount);
		}
        LocalSpringyTreeTrapsAvoided += amount;
	}

    public void IncrementVolcanoesAvoided(int amount = 1)
    {
        if (!PlayingTutorial)
        {
            Data.VolcanoesAvoided += amount;
            Game.Quests.IncrementEvent(GameQuests.VolcanoesAvoided, amount);
        }
        LocalVolcanoesAvoided += amount;
    }

    public void IncrementGeysersAvoided(int amount = 1)
    {
        if (!PlayingTutorial)
        {
            Data.GeysersAvoided += amount;
            // Geyser avoidance reports the AvoidGeyser quest event, and IncrementGeysersUsed
            // reports UseGeyser.
            Game.Quests.IncrementEvent(GameQuests.AvoidGeyser, amount);
        }
        LocalGeysersAvoided += amount;
    }

    public void IncrementGeysersUsed( int amount = 1 )
    {
        if (!PlayingTutorial)
        {
            Data.GeysersUsed += amount;
            Game.Quests.IncrementEvent(GameQuests.UseGeyser, amount);
        }
        LocalGeysersUsed += amount;
    }

    public void IncrementLakesCrossed(int amount = 1)
    {
        if (!PlayingTutorial)
        {
            Data.LakesCrossed += amount;
            Game.Quests.IncrementEvent(GameQuests.LakesCrossed, amount);
        }
        LocalLakesCrossed += amount;
    }

    public void IncrementIcebergsCrossed(int amount = 1)
    {
        if (!PlayingTutorial)
        {
            Data.IcebergsCrossed += amount;
            Game.Quests.IncrementEvent(GameQuests.IcebergsCrossed, amount);
        }
        LocalIcebergsCrossed += amount;
    }

    public void IncrementRocksRidden( int amount = 1 )
    {
        if (!PlayingTutorial)
        {
            Data.RocksRidden += amount;
            Game.Quests.IncrementEvent(GameQuests.RocksRidden, amount);
        }
        LocalRocksRidden += amount;
    }

    public void ClearRunStats()
	{
        // GetFields() without binding flags returns only public fields, so the private
        // partialQuestDistanceXProgress is left untouched.
        foreach (FieldInfo field in GetType().GetFields())
        {
            //Only want to reset local stats
            if (field.Name.StartsWith("Local"))
            {
                ReflectionUtil.SetMemberValue(field, this, 0);
            }
        }

        CharacterHasPerformedTrickBefore = false;
        IsNewSkin = false;
        // Clearing PlayingTutorial here means a tutorial run must set it again after each reset.
        PlayingTutorial = false;
    }
}
