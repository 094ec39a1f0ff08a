// Stand-in for the studio's Java bridge class com.valdarel.unityjavabridge.QuestAccepter, which
// Rebar.QuestsManager.AcceptQuest makes through the Android bridge: it accepts the quest at Play Games
// (here the Play Games stand-in's quests) and answers the game's one-shot callback as the bridge does,
// with a NativeCallback message to the "Aragog" object: {"message": callback, "userData": {"success", "questId"}}.
using System.Collections.Generic;
using System.Text.Json;
using Prime31;
using UnityEngine;

namespace com.valdarel.unityjavabridge
{
	public class QuestAccepter
	{
		/// <summary>The Java constructor's arguments: the activity, the quest's id, the callback's name.</summary>
		public QuestAccepter(object[] args)
		{
			string questId = (string)args[1];
			var quest = PlayGameServices.Quests.Find(q => q.questId == questId);
			bool success = PlayGameServices.isSignedIn() && quest != null && quest.stateEnum == GPGQuestState.OPEN;
			if (success)
			{
				quest.state = (int)GPGQuestState.ACCEPTED;
				quest.currentMilestone.state = (int)GPGQuestMilestoneState.NOT_COMPLETED;
			}
			var reply = new Dictionary<string, object>
			{
				{ "message", args[2] },
				{ "userData", new Dictionary<string, object> { { "success", success }, { "questId", questId } } }
			};
			GameObject.Find("Aragog").SendMessage("NativeCallback", JsonSerializer.Serialize(reply));
		}
	}
}
