/*
 * Shows a quest list overlay: a loading view until the quests manager reports quests loaded, then
 * one row per quest, cloned from a hidden prototype. Each load event rebuilds the list from
 * scratch, and quests whose milestone is already claimed get no row.
 */
using UnityEngine;
using System;
using Prime31;

public class QuestsMenuController : SceneOverlay {
	public GameObject Loading;
	public GameObject Loaded;
	public GameObject RowPrototype;
	
	public void Start() {
		RowPrototype.SetActive(false);
		Loaded.SetActive(false);
		Loading.SetActive(true);
		
		// Subscribing before RefreshQuests means the load event is caught even if the refresh
		// raises it straight away.
		Rebar.QuestsManager.QuestsLoaded += HandleQuestsLoaded;
		Rebar.QuestsManager.RefreshQuests();
	}
	
	void OnDestroy() {
		Rebar.QuestsManager.QuestsLoaded -= HandleQuestsLoaded;
	}
	
	void HandleQuestsLoaded(object sender, EventArgs e) {
		if (!this) {
			Debug.LogError("HandleQuestsLoaded called after menu destruction.");
			return;
		}
		Loading.SetActive(false);
		Loaded.SetActive(true);
		
		// Delete old quest rows
		foreach (var tr in RowPrototype.transform.parent) {
			// Every sibling of the prototype is removed and the prototype is kept as the template;
			// Unity defers Destroy to the end of the frame, so the loop is not disturbed.
			if ((Transform)tr != RowPrototype.transform) {
				Destroy(((Transform)tr).gameObject);
			}
		}
		
		// Instantiate quest rows
		foreach (GPGQuest quest in Rebar.QuestsManager.AllQuests.Values) {
			switch(quest.stateEnum) {
				case GPGQuestState.NOT_STARTED:
				case GPGQuestState.STARTED:
				case GPGQuestState.COMPLETED:
					// Don't show quests that have been claimed already.
					if (quest.currentMilestone.stateEnum == GPGQuestMilestoneState.CLAIMED) {
						break;
					}
					
					GameObject row = (GameObject) Instantiate(RowPrototype);
					// Passing false keeps the prototype's local layout values instead of its world
					// position.
					row.transform.SetParent(RowPrototype.transform.parent, false);
					// Assigning Quest draws the row before it is activated; the row's Start, with
					// its event subscriptions, runs only after SetActive.
					row.GetComponent<QuestRow>().Quest = quest;
					row.SetActive(true);
					break;
			}
		}
	}
	
	public void ShowNativeQuests() {
		Rebar.QuestsManager.ShowQuests();
	}
}
