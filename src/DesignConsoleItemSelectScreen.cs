/*
 * Builds a console screen with one button per item, titled by its Name; each click passes that
 * button's own captured item and the click parameters to pickItemAction.
 */
using System.Collections.Generic;
using Rebar.Util.DesignConsole;
using Rebar.Config;

public class DesignConsoleItemSelectScreen<TItem> : DesignConsoleScreen where TItem : Item
{	
	public DesignConsoleItemSelectScreen(string title, IEnumerable<TItem> items, 
			System.Action<TItem, DesignConsoleButtonControl.ButtonClickParameters> pickItemAction) : base(title)
	{
		foreach (var thisItem in items)
		{
			var thisItemNotModifiedInLambda = thisItem;
            AddButton (thisItem.Name, (parameters) => {pickItemAction(thisItemNotModifiedInLambda, parameters);});
		}
	}
}
