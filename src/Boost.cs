/*
 * Reads a boost item from config. An optional "values" map becomes value overrides, each with
 * first argument 1 and invariant-culture text, and an optional comma-separated "levels" list
 * becomes the level restriction; each list stays null when its key is missing.
 */
using System.Linq;
using System.Collections.Generic;
using Rebar.Config;
using Rebar.Util;

public class Boost : Item
{
	public List<string> LevelRestriction;
	public List<ValueOverride> ValueOverrides;
	public Boost(Dictionary<string, object> dict, int index) : base(dict, index)
	{
		var values = dict.Get<Dictionary<string, object>, string, object>("values", null);
		if(values != null)
		{
			ValueOverrides = new List<ValueOverride>();
			foreach(var pair in values)
			{
				ValueOverrides.Add(new ValueOverride(1, pair.Key, pair.Value.ToStringInvariant()));
			}
		}

		var levels = dict.GetList("levels", ',');
		if(levels != null)
		{
			LevelRestriction = levels.Select(i => i.SafeToString()).ToList();
		}
	}
}
