/*
 * Item database that builds a Challenge from each challenge config entry, ignoring the type and
 * config arguments.
 */
using System.Collections.Generic;
using Rebar.Config;

public class ChallengeDatabase : ItemDatabase<Challenge>
{
	public ChallengeDatabase(List<object> list, Catalog config) : base (list, config){

	}
	
	protected override Challenge MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
	{
		return new Challenge(dict, index);
	}
}
