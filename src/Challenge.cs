/*
 * Holds one challenge definition read from a catalog dictionary: display text, the progress
 * variable's name, reward entries and expression strings for amount, notify interval and failure,
 * which ActiveChallenge evaluates later with a level bound.
 */
using System.Linq;
using System.Collections.Generic;
using Rebar.Config;
using Rebar.Util;


public class Challenge : Item
{
	public string DisplayText;
	public string Variable;
	public string Amount;
	public string ProgressNotifyInterval;
	public string Failed;

	public Dictionary<string, object> Reward;

	public bool MultipleRun = false;
	public bool Boss = false;
	public int TriesBeforeSkipping = 0;
	public EvaluatorFunc Available;
	public List<string> LevelRestriction;
	public int InitialLevel = 0;
	public bool ScriptedOnly = false;
	
	public Challenge(Dictionary<string, object> dict, int index) : base(dict, index)
	{
		DisplayText = dict.Get<string, string, object>("displayText");
		Variable = dict.Get<string, string, object>("variable");
		Amount = dict.Get<string, string, object>("amount");
		// Defaults: progress is reported every 1 unit, and the failure expression 0 never fails.
		ProgressNotifyInterval = dict.Get<string, string, object>("progressNotifyInterval", "1");
		Failed = dict.Get<string, string, object>("failed", "0");

		Reward = dict.GetChildDictionary("reward");

		MultipleRun = dict.Get<bool, string, object>("multiRun", false);
		Boss = dict.Get<bool, string, object>("boss", false);
		TriesBeforeSkipping = dict.Get<int, string, object>("triesBeforeSkipping", 0);
		bool containsRandomness;
		// Availability is parsed once here and defaults to the expression 1.
		Available = ExpressionParser.ParseInfixToFunction(dict.Get<string, string, object>("available", "1"), out containsRandomness, true);

		// The levels entry is a comma-separated list; when it is absent, LevelRestriction stays
		// null rather than empty.
		var levels = dict.GetList("levels", ',');
		if(levels != null) {
			LevelRestriction = levels.Select(i => i.SafeToString()).ToList();
		}
		InitialLevel = dict.Get<int, string, object>("initialLevel", 0);
		ScriptedOnly = dict.Get<bool, string, object>("scriptedOnly", false);
	}
}
