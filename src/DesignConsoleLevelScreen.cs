/*
 * Design-console screen that lists every Level in the catalog inventory, each with a button that
 * locks or unlocks it in the given save game. A count of zero in the save's inventory means
 * locked. Buttons are kept by level ID so that a click can retitle its own button.
 */
using System.Collections.Generic;
using Rebar;
using Rebar.Util;
using Rebar.Util.DesignConsole;

public class DesignConsoleLevelScreen : DesignConsoleScreen
{
    public DesignConsoleLevelScreen(SaveGame saveGame) : base("Unlock Levels")
	{	
		SaveGame = saveGame;
		foreach (Rebar.Config.InventoryItem item in Catalog.Instance.Inventory.GetItems(typeof(Level))) {
			var level = (Level)item;
			AddLevelButton (level.ID);
		}
		
	}
	
	private void AddLevelButton(string levelID) {
		bool isZero = SaveGame.Inventory[levelID] == 0;
		var title = (isZero ? "Unlock " : "Lock ") + levelID;
		levelButtons.Add (levelID, new DesignConsoleButtonControl (title, ToggleLevel, levelID));
		AddControl (levelButtons [levelID]);
	}

	private void ToggleLevel(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		string levelID = (string)parameters.Context;
		bool isZero = SaveGame.Inventory[levelID] == 0;
		if (isZero)
		{
			SaveGame.Inventory.AwardInGame(levelID, 1);
		}
		else
		{
			// Spends the whole current count rather than one copy; for example, a count of 3
			// spends all 3.
			SaveGame.Inventory.Spend(levelID, SaveGame.Inventory[levelID]);
		}
		isZero = !isZero;
		var title = (isZero ? "Unlock " : "Lock ") + levelID;
		levelButtons[levelID].Title = title;
	}

	private SaveGame SaveGame;
	private Dictionary<string, DesignConsoleButtonControl> levelButtons = new Dictionary<string, DesignConsoleButtonControl>();
}
