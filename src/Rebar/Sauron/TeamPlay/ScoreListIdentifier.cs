/*
 * Identifies a score list by schedule, tournament and clan IDs, with value equality over all three
 * fields, so equal keys both compare and hash alike.
 */
using UnityEngine;
using ProtoBuf;
using Rebar.TeamPlay;
using Rebar.TeamPlay.Data;

namespace Rebar.Sauron.TeamPlay
{
	internal struct ScoreListIdentifier
	{
		public readonly long ScheduleID;
		public readonly long TournamentID;
		public readonly ulong ClanID;

		public ScoreListIdentifier (long scheduleID, long tournamentID, ulong clanID)
		{
			ScheduleID = scheduleID;
			TournamentID = tournamentID;
			ClanID = clanID;
		}

		public override bool Equals (object obj)
		{
			if (obj == null)
				return false;
			if (!(obj is ScoreListIdentifier))
				return false;
			var other = (ScoreListIdentifier)obj;
			return ScheduleID == other.ScheduleID && TournamentID == other.TournamentID && ClanID == other.ClanID;
		}

		public bool Equals (ScoreListIdentifier other)
		{
			return ScheduleID == other.ScheduleID && TournamentID == other.TournamentID && ClanID == other.ClanID;
		}

		public override int GetHashCode ()
		{
			// Multiplies the two signed IDs by fixed multipliers, adds the clan ID, then XORs the
			// high 32 bits into the low 32; for example IDs 0, 0 and 5 give 5.
			ulong hash = (ulong)(ScheduleID * 2738901047L + TournamentID * 3105397248L) + ClanID;
			return (int)hash ^ (int)(hash >> 32);
		}

		/// <summary>
		/// Compares the same three fields as Equals, so the operators and Equals always agree.
		/// </summary>
		public static bool operator == (ScoreListIdentifier a, ScoreListIdentifier b)
		{
			return a.ScheduleID == b.ScheduleID && a.TournamentID == b.TournamentID && a.ClanID == b.ClanID;
		}

		public static bool operator != (ScoreListIdentifier a, ScoreListIdentifier b)
		{
			return !(a == b);
		}
	}
}
