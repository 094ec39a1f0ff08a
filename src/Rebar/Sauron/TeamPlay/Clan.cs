/*
 * Holds a clan's ID, name and data text, tied to a TeamPlaySession through its SessionObject base.
 */
using UnityEngine;
using ProtoBuf;
using Rebar.TeamPlay;
using Rebar.TeamPlay.Data;

namespace Rebar.Sauron.TeamPlay
{
	/// <summary>
	/// Clan.
	/// </summary>
	public class Clan : SessionObject
	{
		/// <summary>
		/// ClanData is not set here and stays null until a caller assigns it.
		/// </summary>
		public Clan (TeamPlaySession session, ulong clanID, string name)
			: base (session)
		{
			ClanID = clanID;
			Name = name;
		}

		public ulong ClanID { get; set; }
		public string ClanData { get; set; }
		public string Name { get; set; }
	}
}
