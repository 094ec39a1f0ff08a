/*
 * Displays one quest as a UI row and keeps it in step with the quests manager. Assigning Quest
 * redraws the row. Once Start has subscribed, accept, complete and claim events for the same quest
 * ID redraw it again. A claimed milestone with a premium currency reward also plays an award
 * effect from the claim button. Accept and Claim send their request, then lock their button and
 * show LOADING.
 */
using UnityEngine;
using UnityEngine.UI;
using Prime31;
using Rebar;
using Rebar.Config;
using Rebar.Analytics;
using Rebar.Saving;
using Rebar.Util;
using System.Text.RegularExpressions;

public class QuestRow : MonoBehaviour {
	public Image Icon;
	
	public Text Name;
	public Text Description;
	
	public GameObject AcceptUI;
	public GameObject ActiveUI;
	public GameObject CompleteUI;
	public GameObject Highlight;
	
	public Button AcceptButton;
	public Text AcceptButtonText;
	
	public Image QuestProgressBar;
	public Text QuestProgress;
	public Button ClaimButton;
	public Text ClaimButtonText;
	
	/// <summary>
	/// Matches a number made of digits and commas, optional whitespace, then the words cat cash as
	/// whole words; with the IgnoreCase used below, "Win 1,500 Cat Cash" matches "1,500 Cat Cash".
	/// </summary>
	private const string CatCashRegexStr = @"\b([0-9,]+)\s*cat cash\b";
	
	string QuestProgressFormat = "{0}/{1}";
	
	GPGQuest quest;
	/// <summary>
	/// Setting the quest redraws the row at once, so every UI reference must already be assigned
	/// before this is set.
	/// </summary>
	public GPGQuest Quest {
		get {
			return quest;
		}
		set {
			quest = value;
			UpdateDisplay();
		}
	}

	/// <summary>
	/// Subscribing in Start means events raised before the row's first active frame are not seen.
	/// OnDestroy removes the handlers so the static events stop reaching this row.
	/// </summary>
	void Start() {
		Rebar.QuestsManager.QuestAccepted += HandleQuestUpdated;
		Rebar.QuestsManager.QuestCompleted += HandleQuestUpdated;
		Rebar.QuestsManager.QuestClaimed += HandleQuestUpdated;
	}
	
	void OnDestroy() {
		Rebar.QuestsManager.QuestAccepted -= HandleQuestUpdated;
		Rebar.QuestsManager.QuestCompleted -= HandleQuestUpdated;
		Rebar.QuestsManager.QuestClaimed -= HandleQuestUpdated;
	}
	
	/// <summary>
	/// Every row receives every quest's events; only the row whose quest ID matches is redrawn.
	/// </summary>
	void HandleQuestUpdated(object sender, QuestEventArgs e) {
		if (e.QuestID == quest.questId) {
			// The award effect plays only when the milestone is claimed and the premium amount is
			// positive. The amount is cast to int before the check, so a value below one counts as
			// zero.
			if (quest.currentMilestone.stateEnum == GPGQuestMilestoneState.CLAIMED) {
				AwardData awardData = GameQuests.GetReward(e.AwardData);
				var currency = awardData.GetCurrency(CurrencyType.Premium);
				if (currency != null && (int)currency.Amount > 0) {
					UIController.AwardedCurrencyDuringUI((int)currency.Amount, ClaimButton.transform.position, null);
				}
			}
			UpdateDisplay();
		}
	}
	
	public void Accept() {
		Rebar.QuestsManager.AcceptQuest(quest.questId);
		// The button stays locked so the request cannot be sent twice; the matching event then
		// redraws the row.
		AcceptButton.interactable = false;
		AcceptButtonText.text = "LOADING";
	}
	
	public void Claim() {
		Rebar.QuestsManager.ClaimQuestReward(quest.questId);
		ClaimButton.interactable = false;
		ClaimButtonText.text = "LOADING";
	}
	
	void UpdateDisplay() {
		// Hiding every panel first leaves only the current state's panel shown, or none if the
		// state matches no case below.
		AcceptUI.SetActive(false);
		ActiveUI.SetActive(false);
		CompleteUI.SetActive(false);
		Highlight.SetActive(false);
		
		switch (quest.stateEnum) {
		case GPGQuestState.STARTED:
			ActiveUI.SetActive(true);
			// For example, a count of 3 with a target of 10 gives a fill of 0.3 and the text
			// "3/10".
			QuestProgressBar.fillAmount = (float)quest.currentMilestone.currentCount / (float)quest.currentMilestone.targetCount;
			QuestProgress.text = string.Format(QuestProgressFormat, quest.currentMilestone.currentCount, quest.currentMilestone.targetCount);
			break;
			
		case GPGQuestState.COMPLETED:
			CompleteUI.SetActive(true);
			Highlight.SetActive(true);
			// Only a milestone in COMPLETED_NOT_CLAIMED enables claiming; any other milestone
			// state shows a disabled CLAIMED button.
			if (quest.currentMilestone.stateEnum != GPGQuestMilestoneState.COMPLETED_NOT_CLAIMED) {
				ClaimButton.interactable = false;
				ClaimButtonText.text = "CLAIMED";
			} else {
				ClaimButton.interactable = true;
				ClaimButtonText.text = "CLAIM";
			}
			break;
			
		case GPGQuestState.NOT_STARTED:
			AcceptUI.SetActive(true);
			break;
		}
		
		// Generic stuff
		Name.text = quest.name;
		
		var modifiedDesc = quest.questDescription;
		// CatCashFormat wraps each match in a rich-text color tag.
		modifiedDesc = Regex.Replace(modifiedDesc, CatCashRegexStr, CatCashFormat, RegexOptions.IgnoreCase);
		Description.text = modifiedDesc;
		
		DisplayedIcon = GameQuests.GetIconResourceNameFromEventID(quest.currentMilestone.eventId);
	}
	
	
	private static string CatCashFormat(Match match) {
		return "<color=\"#e28632\">" + match.Value + "</color>";
	}
	
	private string _displayedIcon = null;
	/// <summary>
	/// The icon prefab is loaded only when the resource name changes, so repeated redraws of the
	/// same quest don't reload it.
	/// </summary>
	private string DisplayedIcon {
		get {
			return _displayedIcon;
		}
		set {
			if (_displayedIcon != value) {
				_displayedIcon = value;
				PrefabLoader.Load(_displayedIcon, (GameObject loadedObject) => {
					// The load finishes later. If the row was destroyed meanwhile, Unity's
					// destroyed-object check makes this true, and the callback exits before
					// touching the image.
					if (!this) {
						return;
					}
					ItemResources itemResources = loadedObject.GetComponent<ItemResources>();
					Icon.gameObject.SetActive(true);
					Icon.sprite = itemResources.Icon;
				}, true);
			}
		}
	}
}
