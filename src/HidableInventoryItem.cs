/*
 * Inventory item whose visibility comes from a config expression that is parsed on first use and
 * cached.
 */
using System.Collections.Generic;
using Rebar.Config;
using Rebar.Util;

public class HidableInventoryItem : InventoryItem
{
	private string hiddenExpression;
	private EvaluatorExpression hidden;
	
	public HidableInventoryItem(Dictionary<string, object> dict, int sortOrder) : base(dict, sortOrder)
	{
		hiddenExpression = dict.Get<string, string, object>("hidden", null);
	}
	
	/// <summary>
	/// An empty or unparsable expression means not hidden, and a failed parse is retried on each
	/// call. Constant expressions ignore the save game; other expressions read its context, or run
	/// with null variables when saveGame is null. Any nonzero value means hidden.
	/// </summary>
	public bool GetHidden(SaveGame saveGame)
	{
		if(hidden == null)
		{
			if(string.IsNullOrEmpty(hiddenExpression))
			{
				return false;
			}
			hidden = ExpressionParser.ParseInfixToExpression(hiddenExpression);
			if(hidden == null)
			{
				return false;
			}
		}
		if(hidden.IsConstant)
		{
			return NumberUtil.IsNonZero(hidden.GetValue(null));
		}
		else
		{
			EvaluatorVariables variables = null;
			if(saveGame != null)
			{
				variables = new EvaluatorVariables();
				saveGame.AddToContext(variables);
			}
			return NumberUtil.IsNonZero(hidden.GetValue(variables));
		}
	}
	
	public bool GetHiddenAndUnowned(SaveGame saveGame)
	{
		// saveGame must be non-null here, because its inventory is read before GetHidden.
		return !saveGame.Inventory.OwnAny(ID) && GetHidden(saveGame);
	}
}
