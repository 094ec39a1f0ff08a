/*
 * Bundles a tournament schedule ID and a tournament ID into a value whose fields are fixed once
 * constructed.
 */
using UnityEngine;
using ProtoBuf;

namespace Rebar.Sauron.TeamPlay
{
	public struct PlayerFetchContext
	{
		public readonly long TournamentScheduleID;
		public readonly long TournamentID;

		public PlayerFetchContext (long scheduleID, long tournamentID)
		{
			TournamentScheduleID = scheduleID;
			TournamentID = tournamentID;
		}
	}
}
