/*
 * Item database that turns each boost config entry into a Boost, ignoring the type and config
 * arguments.
 */
using System.Collections.Generic;
using Rebar.Config;

public class BoostDatabase : ItemDatabase<Boost>
{
	public BoostDatabase(List<object> list, Catalog config) : base (list, config)
	{
	}
	
	protected override Boost MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
	{
		return new Boost(dict, index);
	}
}
