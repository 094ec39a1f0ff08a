/*
 * Registers a factory that maps inventory entry type strings to Gear, Level, Sled, SledSkin or
 * ChallengeItem instances.
 */
using Rebar.Config;
using UnityEngine;

public class ObleViaInventoryItems : MonoBehaviour
{
	public static void Setup()
	{
		ItemDatabase<InventoryItem>.AddItemFactory(delegate(int index, string type, System.Collections.Generic.Dictionary<string, object> dict, ConfigurationFile config)
		{
			if(type == "gear")
			{
				return new Gear(dict, index);
			}
			else if(type == "level")
			{
				return new Level(dict, index);
			}
			else if(type == "sled")
			{
				return new Sled(dict, index);
			}
			else if(type == "sledSkin")
			{
				return new SledSkin(dict, index);
			}
			else if(type == "challenge")
			{
				return new ChallengeItem(dict, index);
			}
			// Any other type string yields null.
			return null;
		});
	}
}
