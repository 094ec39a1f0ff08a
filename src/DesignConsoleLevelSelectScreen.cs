/*
 * Item-select screen over every Level in the catalog inventory, forwarding the picked level to
 * pickLevelAction.
 */
using Rebar.Util.DesignConsole;
using Rebar.Config;

public class DesignConsoleLevelSelectScreen : DesignConsoleItemSelectScreen<Level>
{
    public DesignConsoleLevelSelectScreen(string title, System.Action<Level, DesignConsoleButtonControl.ButtonClickParameters> pickLevelAction) 
        : base(title, Catalog.Instance.Inventory.GetItems<Level>(), pickLevelAction)
	{	
	}
}
