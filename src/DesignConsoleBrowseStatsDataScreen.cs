/*
 * Shows a console screen for save-game statistics. Each listed name is paired by reflection with a
 * "Local"-prefixed member on the per-run stats object and a member of the same name on the totals
 * object. The constructor resolves these pairs and adds editors for the day, week and month
 * counters. OnGUI then draws one button per pair each frame, and a click pushes a screen of text
 * fields that write parsed values back through reflection.
 */
using System;
using System.Reflection;
using Rebar;
using Rebar.Util;
using Rebar.Util.DesignConsole;
using UnityEngine;

public class DesignConsoleBrowseStatsDataScreen : DesignConsoleScreen
{
	private	Stats		LocalStats;
	private	StatsData	GlobalStats;

	private StatInfo[] Stats;

	/// <summary>
	/// Each name must exist both as "Local" + name on Stats and as name on StatsData. A name whose
	/// lookup throws is dropped.
	/// </summary>
	private readonly string[] StatNames = new string[]
	{
		"SnowmenDestroyed",
		"ScarecrowsDestroyed",
		"HayBalesDestroyed",
		"BerryBushesDestroyed",
		"LogStacksDestroyed",
		"PumpkinsDestroyed",
		"SnowmanHeadCarryDistance",
		"ScarecrowHeadCarryDistance",
		"Hangtime",
		"Distance",
		"DistanceX",
		"TrickCount",
		"TrickCoins",
		"CoinsCollected",
		"GoatsCollected",
		"PersonalRecordBreaks",
		"FriendRecordBreaks",
		"PitFalls",
		"SlideDistance",
		"BossCollectibles",
		"FuelCans",
        "HayBalesAvoided",
        "SnowmenAvoided",
        "ScarecrowsAvoided",
        "HayBaleStacksAvoided",
        "CampfiresAvoided",
        "SpringyTreeTrapsAvoided",
        "VolcanoesAvoided",
        "GeysersAvoided",
        "GeysersUsed",
        "LakesCrossed",
        "IcebergsCrossed",
        "RocksRidden",
		"ConsecutiveTrickDays"
	};

	public DesignConsoleBrowseStatsDataScreen( SaveGame saveGame ) : base( "Stats Data" )
    {
		LocalStats = saveGame.Stats;
		GlobalStats = saveGame.Stats.Data;

		Stats = new StatInfo[StatNames.Length];
		int statIndex = 0;

		foreach(string statName in StatNames)
		{
			try
			{
				// When a lookup fails, the name is logged and statIndex is not advanced, so the
				// filled entries of Stats stay packed from the front.
				MemberInfo localStat = ReflectionUtil.GetMemberInfo( "Local" + statName, LocalStats );
				MemberInfo statInfo = ReflectionUtil.GetMemberInfo( statName, GlobalStats );
				Stats[statIndex] = new StatInfo( statName, localStat, statInfo );
				++statIndex;
			}
			catch(Exception e)
			{
				Debug.LogError("Unable to find stat " + statName);
			}
		}
		// Trims the unused tail left by skipped names; when every name is found, the length stays
		// the same.
		Array.Resize( ref Stats, statIndex );

		// The field is bounded from 0 to int.MaxValue and reads and writes the totals object
		// directly.
		AddIntTextField("Games Today", () => GlobalStats.GamesPlayedToday, value => GlobalStats.GamesPlayedToday = value, 0, int.MaxValue );

		// The label is a function, so it shows the current day on every draw. A click pushes a
		// date editor seeded with that day, and the editor writes changes back through the setter.
		AddButton
		(
			()=>("Today: " + GlobalStats.LastGamePlayedDay),
				new DesignConsoleButtonControl.ClickWithParameters
				(
					p => p.Displayer.PushScreen( new DesignConsoleEditDateTimeScreen( GlobalStats.LastGamePlayedDay, dt => GlobalStats.LastGamePlayedDay = dt, "Set Last Game Played Day" ) )
				)
		);

		AddIntTextField("Games This Week", () => GlobalStats.GamesPlayedThisWeek, value => GlobalStats.GamesPlayedThisWeek = value, 0, int.MaxValue );

		AddButton
		(
			()=>("This Week: " + GlobalStats.LastGamePlayedWeek),
			new DesignConsoleButtonControl.ClickWithParameters( p => p.Displayer.PushScreen( new DesignConsoleEditDateTimeScreen( GlobalStats.LastGamePlayedWeek, dt => GlobalStats.LastGamePlayedWeek = dt, "Set Last Game Played Week" ) ) )
		);

		AddIntTextField("Games This Month", () => GlobalStats.GamesPlayedThisMonth, value => GlobalStats.GamesPlayedThisMonth = value, 0, int.MaxValue );

		AddButton
		(
			()=>("This Month: " + GlobalStats.LastGamePlayedMonth),
			new DesignConsoleButtonControl.ClickWithParameters( p => p.Displayer.PushScreen( new DesignConsoleEditDateTimeScreen(GlobalStats.LastGamePlayedMonth, dt => GlobalStats.LastGamePlayedMonth = dt, "Set Last Game Played Month" ) ) )
		);
	}

	// Overriden to add a stat editor
	public override void OnGUI( DesignConsoleDisplayer displayer )
	{
		DesignConsoleTextControl.DisplayOnce("Stat Name: This Run / Total");

		foreach( StatInfo stat in Stats )
		{
			// The label reads "run value / total" to match the header, and both values are read by
			// reflection on every draw.
			if ( DesignConsoleButtonControl.DisplayOnce( stat.StatName + ": " + ReflectionUtil.GetMemberValue( stat.LocalStat, LocalStats ) + "/" + ReflectionUtil.GetMemberValue( stat.GlobalStat, GlobalStats ) ) )
			{
				// A copy of the loop variable keeps each closure bound to this stat's members
				// rather than to a shared iteration variable.
				StatInfo thisInfo = stat;
				DesignConsoleScreen screen = new DesignConsoleScreen("Edit " + stat.StatName);
				screen.AddTextField( "Local value", ReflectionUtil.GetMemberValue( thisInfo.LocalStat, LocalStats ).ToString(), s =>
				{
					float newStatValue;
					// Input that does not parse as a float is ignored, and the stat keeps its
					// value.
					if ( float.TryParse( s, out newStatValue ) )
					{
						ReflectionUtil.SetMemberValue( thisInfo.LocalStat, LocalStats, newStatValue );
					}
				} );
				screen.AddTextField( "Global value", ReflectionUtil.GetMemberValue( thisInfo.GlobalStat, GlobalStats ).ToString(), s =>
				{
					float newStatValue;
					if ( float.TryParse( s, out newStatValue ) )
					{
						ReflectionUtil.SetMemberValue( thisInfo.GlobalStat, GlobalStats, newStatValue );
					}
				} );
				displayer.PushScreen( screen );
			}
		}

		base.OnGUI( displayer );
	}

	/// <summary>
	/// Holds a stat name with its per-run and total members as resolved in the constructor.
	/// </summary>
	private class StatInfo
	{
		public readonly string StatName;
		public readonly MemberInfo LocalStat;
		public readonly MemberInfo GlobalStat;

		public StatInfo( string statName, MemberInfo localStat, MemberInfo globalStat )
		{
			StatName = statName;
			LocalStat = localStat;
			GlobalStat = globalStat;
		}
	}
}
