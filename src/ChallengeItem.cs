/*
 * Inventory item that also records the challenge ID from its config, or null when the key is
 * absent.
 */
using System.Collections.Generic;
using Rebar.Config;
using Rebar.Util;

public class ChallengeItem : InventoryItem
{
	public string ChallengeID;
	public ChallengeItem(Dictionary<string, object> dict, int index) : base(dict, index)
	{
		ChallengeID = dict.Get<string, string, object>("challengeID", null);
	}
}
