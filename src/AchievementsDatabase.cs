/*
 * Builds tiered achievements from config entries and rejects any tier whose unique index is reused
 * or above 63. Used indices are tracked as bits of one 64-bit mask that is shared across every
 * achievement this database creates.
 */
using System.Collections.Generic;
using System;
using Rebar.Config;
using Rebar.Util;

public class AchievementsDatabase : ItemDatabase<TieredAchievement>
{
	private ulong usedUniqueIndices = 0; 
	public AchievementsDatabase(List<object> itemDefinitions, Catalog config) : base(itemDefinitions, config)
	{
	}
	
	protected override TieredAchievement MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
	{
		var result = new TieredAchievement(dict, index);
		
		foreach(var info in result.Tiers)
		{
			var uniqueIndex = info.UniqueIndex;
			if(BitSetUtil.IsBitSet(usedUniqueIndices, uniqueIndex))
			{
				throw new Exception("Reused unique index " + uniqueIndex + " in achievement " + result.Name);
			}
			
			if(uniqueIndex > 63)
			{
				throw new Exception("Invalid unique index " + uniqueIndex + " in achievement " + result.Name);
			}
			
			// Setting the bit lets later tiers catch the duplicate, including tiers of other
			// achievements.
			usedUniqueIndices = BitSetUtil.SetBit(usedUniqueIndices, uniqueIndex);
		}
		
		return result;
	}
}
