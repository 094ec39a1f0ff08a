/*
 * Defines a gear inventory item read from config. It holds a resource name, winnable and
 * purchasable flags, descriptions, a challenge, sounds, special-mechanic text and optional value
 * overrides, plus an availability expression compiled to a function. RefreshContext marks a single
 * gear as selected in the shared evaluator variables.
 */
using System.Collections.Generic;
using Rebar.Config;
using Rebar.Util;

public class Gear : HidableInventoryItem
{
	public const string DefaultGearID = "StandardGear";
	public const string ChangedNotification = "GearChangedNotification";
	
	public string GameResources;
	public bool Winnable;
	public bool Purchasable;
	public string UnlockDescription;
	public string Challenge;
	public EvaluatorFunc Available;
	public string AvailabilityDescription;
	public SoundOverrideSet Sounds;
	
	public string SpecialMechanicTitle;
	public string SpecialMechanicText;

    public List<ValueOverride> ValueOverrides;
	
	public Gear(Dictionary<string, object> dict, int index) : base(dict, index)
	{
		GameResources = dict.Get<string, string, object>("gameResources", null);
		Winnable = dict.Get<bool, string, object>("winnable", false);
		Purchasable = dict.Get<bool, string, object>("purchasable", false);
		bool containsRandomness;
		// A missing "available" key defaults to the expression "1".
		Available = ExpressionParser.ParseInfixToFunction(dict.Get<string, string, object>("available", "1"), out containsRandomness, true);
		AvailabilityDescription = dict.Get<string, string, object>("availabilityDescription", "NOT AVAILABLE YET");
		UnlockDescription = dict.Get<string, string, object>("unlockDescription", "Locked");
		Challenge = dict.Get<string, string, object>("challenge", null);
		// Sounds is built even when the key is missing, in which case null is passed to
		// SoundOverrideSet.
		Sounds = new SoundOverrideSet(dict.Get<Dictionary<string, object>, string, object>("sounds", null));
		
		SpecialMechanicTitle = dict.Get<string, string, object>("specialMechanicTitle", null);
		SpecialMechanicText = dict.Get<string, string, object>("specialMechanic", null);

        // Each override gets first argument 1 and its value as invariant-culture text;
        // ValueOverrides stays null when there is no "values" map.
        var values = dict.Get<Dictionary<string, object>, string, object>("values", null);
        if (values != null)
        {
            ValueOverrides = new List<ValueOverride>();
            foreach (var pair in values)
            {
                ValueOverrides.Add(new ValueOverride(1, pair.Key, pair.Value.ToStringInvariant()));
            }
        }
	}
	
	/// <summary>
	/// Sets the variable named by gearID to 1 and removes every other gear's variable, so at most
	/// one gear variable remains set. If gearID matches no gear, all gear variables are cleared.
	/// </summary>
	public static void RefreshContext(string gearID)
	{
		var gearSet = Catalog.Instance.Inventory.GetItems<Gear>();
		foreach(var gear in gearSet)
		{
			if(gear.ID == gearID)
			{
				EvaluatorVariables.Instance[gearID] = 1.0;
			}
			else
			{
				EvaluatorVariables.Instance.RemoveVariable(gear.ID);
			}
		}
	}
}
