/*
 * Highlights the quests button when any loaded quest has a completed, unclaimed milestone,
 * re-checking each time quests load, and requests a quest refresh when a milestone's count has
 * reached its target.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestsButtonFlasher : MainMenuPulseController
{
	bool refreshAllowed = true;

	void Start () 
	{
		Rebar.QuestsManager.QuestsLoaded += QuestsLoaded;
	}

	void OnDestroy()
	{
		Rebar.QuestsManager.QuestsLoaded -= QuestsLoaded;
	}

	private void QuestsLoaded(object sender, System.EventArgs e)
	{
		UpdateHighlight();
	}

	protected override bool CheckShouldBeHighlighted()
	{
		bool shouldRefresh = false;
		foreach(Prime31.GPGQuest quest in Rebar.QuestsManager.AllQuests.Values)
		{
			// An early return here skips the refresh check for any remaining quests.
			if (quest.currentMilestone.stateEnum == Prime31.GPGQuestMilestoneState.COMPLETED_NOT_CLAIMED)
				return true;
			if (quest.currentMilestone.currentCount >= quest.currentMilestone.targetCount)
				shouldRefresh = true;
		}

		if (shouldRefresh && refreshAllowed)
		{
			// Nothing sets this flag back to true, so each instance requests at most one refresh.
			refreshAllowed = false;
			Rebar.QuestsManager.RefreshQuests();
		}

		return false;
	}
}
