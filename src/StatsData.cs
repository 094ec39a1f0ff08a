/*
 * Serializable lifetime gameplay counters for a save, plus per-location bests in LocationStats
 * keyed by string, and day, week and month game counts each paired with a date field.
 */
using System;
using System.Collections.Generic;
using Rebar.Saving;

[Serializable]
public class StatsData : ReflectionSerializable
{
	public int SessionCount;
	
	public int GamesPlayedCount;

	public int AdCount;

	public int SnowmenDestroyed;
	public int ScarecrowsDestroyed;
	public int HayBalesDestroyed;
	public int BarrelsDestroyed;
	public int BerryBushesDestroyed;
	public int LogStacksDestroyed;
	public int PumpkinsDestroyed;

	public float SnowmanHeadCarryDistance;
	public float ScarecrowHeadCarryDistance;

	public float Hangtime;
	public float Distance;
	public float DistanceX;

	public int TrickCount;
	public int TrickCoins;
	
	public int CoinsCollected;
	public int GoatsCollected;
	
	public int PersonalRecordBreaks;
	public int FriendRecordBreaks;

	public int PitFalls;
	public int LavaDeaths;
	public int WaterDeaths;

	public int SlideDistance;

	public int BossCollectibles;

	public int FuelCans;

	public int HayBalesAvoided;
	public int BarrelsAvoided;
	public int SnowmenAvoided;
	public int ScarecrowsAvoided;
	public int HayBaleStacksAvoided;
	public int CampfiresAvoided;
	public int SpringyTreeTrapsAvoided;
	public int VolcanoesAvoided;
	public int LakesCrossed;
	public int IcebergsCrossed;
	public int RocksRidden;
	public int GeysersAvoided;
	public int GeysersUsed;
	
	/// <summary>
	/// Created empty so a fresh instance has a usable dictionary before any location is recorded.
	/// </summary>
	public Dictionary<string, LocationStats> StatsPerLocation = new Dictionary<string, LocationStats>();
	
	public int ConsecutiveTrickDays;
	public DateTime LastTrickDate = default(DateTime);

	/// <summary>
	/// Both lists start empty rather than null.
	/// </summary>
	public List<string> CharactersWithTricks = new List<string>();
	public List<string> SledSkinsUsed = new List<string>();
	
	public int GamesPlayedToday;
	/// <summary>
	/// Each period counter sits beside a date field; both start at zero and default(DateTime).
	/// </summary>
	public DateTime LastGamePlayedDay = default(DateTime);
	public int GamesPlayedThisWeek;
	public DateTime LastGamePlayedWeek = default(DateTime);
	public int GamesPlayedThisMonth;
	public DateTime LastGamePlayedMonth = default(DateTime);
}

[Serializable]
public class LocationStats : IEquatable<LocationStats>
{
	public float FarthestX;
	public float LongestDistance;
	public float HighestJump;
	public float MostTricks;
	public float MaxSpeed;
	public int GamesPlayed;
	
	/// <summary>
	/// Null or any non-LocationStats object compares unequal; otherwise the typed overload decides.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (obj == null) {
			return false;
		}
		if (obj is LocationStats) {
			return Equals((LocationStats) obj);
		}
		return false;
	}

	/// <summary>
	/// Field-by-field comparison with exact float equality, so values differing only by rounding
	/// count as different.
	/// </summary>
	public bool Equals(LocationStats other)
	{
		return FarthestX == other.FarthestX &&
			LongestDistance == other.LongestDistance &&
			HighestJump == other.HighestJump &&
			MostTricks == other.MostTricks &&
			MaxSpeed == other.MaxSpeed &&
			GamesPlayed == other.GamesPlayed;
	}

	public override int GetHashCode()
	{
		// Equal instances hash alike since the same fields feed the formula. E.g. GamesPlayed 2,
		// MaxSpeed 1.5, MostTricks 1, HighestJump 2, LongestDistance 0.5, FarthestX 4 gives
		// ((3+1)*2+0.5)*4 = 34; any FarthestX of 0 gives 0.
		return (int) (((GamesPlayed * MaxSpeed + MostTricks) * HighestJump + LongestDistance) * FarthestX);
	}
}
