// Stand-in for the Prime31 Google Play Game Services plug-in (PlayGameServices, GPGManager and the GPG*
// types). A local player signs in at once; achievements, quests, events and leaderboard scores are kept
// in memory (the public lists below), and the native UIs only record that they were asked for. Leaderboard
// scores and quest claims are answered on the next frame, as the plug-in's native callback arrives after
// the request.
// Quest states carry both naming sets the game uses (OPEN/ACCEPTED and NOT_STARTED/STARTED; CLAIMING and
// COMPLETED_NOT_CLAIMED).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public enum GPGToastPlacement
	{
		BOTTOM_CENTER = 4
	}

	public enum GPGQuestState
	{
		OPEN = 2,
		ACCEPTED = 3,
		COMPLETED = 4,
		FAILED = 6,
		NOT_STARTED = OPEN,
		STARTED = ACCEPTED
	}

	public enum GPGQuestMilestoneState
	{
		NOT_COMPLETED = 1,
		COMPLETED_NOT_CLAIMED = 2,
		CLAIMED = 3,
		NOT_STARTED = 4,
		CLAIMING = COMPLETED_NOT_CLAIMED
	}

	public enum GPGLeaderboardTimeScope
	{
		Today = 1,
		ThisWeek = 2,
		AllTime = 3
	}

	public class GPGPlayerInfo
	{
		public string playerId;
		public string name;
		public string avatarUri;
		public string avatarUrl;
	}

	public class GPGAchievementMetadata
	{
		public string achievementId;
		public string name;
		public string achievementDescription;
		public int xpValue;
		/// <summary>0 unlocked, 1 revealed, 2 hidden.</summary>
		public int state;
		public int type;
		public int numberOfSteps;
		public int completedSteps;
	}

	public class GPGQuestMilestone
	{
		public string questId;
		public string questMilestoneId;
		public string eventId;
		public long currentCount;
		public long targetCount;
		public string rewardData;
		public int state;

		public GPGQuestMilestoneState stateEnum { get { return (GPGQuestMilestoneState)state; } }

		internal GPGQuestMilestone Copy() { return (GPGQuestMilestone)MemberwiseClone(); }
	}

	public class GPGQuest
	{
		public string questId;
		public string name;
		public string questDescription;
		public int state;
		public GPGQuestMilestone currentMilestone;

		public GPGQuestState stateEnum { get { return (GPGQuestState)state; } }

		internal GPGQuest Copy()
		{
			var copy = (GPGQuest)MemberwiseClone();
			copy.currentMilestone = currentMilestone == null ? null : currentMilestone.Copy();
			return copy;
		}
	}

	public class GPGScore
	{
		public string leaderboardId;
		public string playerId;
		public string displayName;
		public long value;
		public long rank;
		public bool isSocial;
	}

	public static class GPGManager
	{
		public static event Action<string> authenticationSucceededEvent;
		public static event Action<string> authenticationFailedEvent;
		public static event Action userSignedOutEvent;
		public static event Action<string> profileImageLoadedAtPathEvent;
		public static event Action<string, bool> unlockAchievementSucceededEvent;
		public static event Action<GPGQuest> questListLauncherAcceptedQuestEvent;
		public static event Action<GPGQuestMilestone> questClaimedRewardsForQuestMilestoneEvent;
		public static event Action<GPGQuest> questCompletedEvent;
		public static event Action<List<GPGQuest>> allQuestsLoadedEvent;
		public static event Action<List<GPGScore>> loadScoresSucceededEvent;
		public static event Action<string, string> loadScoresFailedEvent;

		internal static void Raise<T>(Action<T> e, T arg) { if (e != null) e(arg); }

		internal static void AuthenticationSucceeded(string id) { Raise(authenticationSucceededEvent, id); }
		internal static void AchievementUnlocked(string id, bool fromIncrement) { if (unlockAchievementSucceededEvent != null) unlockAchievementSucceededEvent(id, fromIncrement); }
		internal static void QuestClaimed(GPGQuestMilestone m) { Raise(questClaimedRewardsForQuestMilestoneEvent, m); }
		internal static void QuestCompleted(GPGQuest q) { Raise(questCompletedEvent, q); }
		internal static void QuestsLoaded(List<GPGQuest> q) { Raise(allQuestsLoadedEvent, q); }
		internal static void ScoresLoaded(List<GPGScore> s) { Raise(loadScoresSucceededEvent, s); }
		internal static void ScoresFailed(string id, string error) { if (loadScoresFailedEvent != null) loadScoresFailedEvent(id, error); }
	}

	public static class PlayGameServices
	{
		// In-memory service state.
		public static GPGPlayerInfo LocalPlayer = new GPGPlayerInfo { playerId = "local-player", name = "Local Player" };
		public static readonly List<GPGAchievementMetadata> Achievements = new List<GPGAchievementMetadata>();
		public static readonly List<GPGQuest> Quests = new List<GPGQuest>();
		public static readonly Dictionary<string, long> Events = new Dictionary<string, long>();
		public static readonly Dictionary<string, List<GPGScore>> Leaderboards = new Dictionary<string, List<GPGScore>>();
		/// <summary>Native screens asked for ("achievements", "quests"), in order.</summary>
		public static readonly List<string> ShownScreens = new List<string>();

		static bool signedIn;
		static readonly Queue<Action> laterAnswers = new Queue<Action>();
		static AnswerDispatcher dispatcher;

		class AnswerDispatcher : MonoBehaviour
		{
			void Update()
			{
				while (laterAnswers.Count > 0)
					laterAnswers.Dequeue()();
			}
		}

		static void AnswerNextFrame(Action answer)
		{
			if (dispatcher == null)
			{
				var manager = new GameObject("GPGManager");
				UnityEngine.Object.DontDestroyOnLoad(manager);
				dispatcher = manager.AddComponent<AnswerDispatcher>();
			}
			laterAnswers.Enqueue(answer);
		}

		/// <summary>Off-device there is no Android activity.</summary>
		public static AndroidJavaObject NativePlugin { get { return null; } }

		public static void authenticate()
		{
			signedIn = true;
			GPGManager.AuthenticationSucceeded(LocalPlayer.playerId);
		}

		public static bool isSignedIn()
		{
			return signedIn;
		}

		public static void signOut()
		{
			signedIn = false;
		}

		public static GPGPlayerInfo getLocalPlayerInfo()
		{
			return signedIn ? LocalPlayer : new GPGPlayerInfo();
		}

		public static void loadProfileImageForUri(string uri)
		{
			// No images are served here; the loaded event never comes.
		}

		public static List<GPGAchievementMetadata> getAllAchievementMetadata()
		{
			return new List<GPGAchievementMetadata>(Achievements);
		}

		public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
		{
			if (!signedIn)
				return;
			var a = Achievements.Find(x => x.achievementId == achievementId);
			if (a != null)
				a.state = 0;
			GPGManager.AchievementUnlocked(achievementId, false);
		}

		public static void incrementAchievement(string achievementId, int numSteps)
		{
			if (!signedIn)
				return;
			var a = Achievements.Find(x => x.achievementId == achievementId);
			if (a == null || a.state == 0)
				return;
			a.completedSteps = Math.Min(a.numberOfSteps, a.completedSteps + numSteps);
			if (a.completedSteps >= a.numberOfSteps)
			{
				a.state = 0;
				GPGManager.AchievementUnlocked(achievementId, true);
			}
		}

		/// <summary>
		/// The body is empty, so placement and offset have no effect; the plugin passes them on so
		/// that Play Games shows its achievement toasts there.
		/// </summary>
		public static void setAchievementToastSettings(GPGToastPlacement placement, int offset)
		{
		}

		/// <summary>
		/// This call is only recorded in ShownScreens, and so is showQuestList; the plugin opens
		/// the Play Games achievements screen and quest list.
		/// </summary>
		public static void showAchievements()
		{
			ShownScreens.Add("achievements");
		}

		public static void showQuestList()
		{
			ShownScreens.Add("quests");
		}

		// Answered on the next frame too, as the native callback comes after the request.
		public static void loadAllQuests()
		{
			if (!signedIn)
				return;
			AnswerNextFrame(() => GPGManager.QuestsLoaded(Quests.ConvertAll(q => q.Copy())));
		}

		public static void incrementEvent(string eventId, int steps)
		{
			if (!signedIn)
				return;
			long count;
			Events.TryGetValue(eventId, out count);
			Events[eventId] = count + steps;

			foreach (var quest in Quests)
			{
				var m = quest.currentMilestone;
				if (quest.stateEnum != GPGQuestState.ACCEPTED || m == null || m.eventId != eventId)
					continue;
				m.currentCount = Math.Min(m.targetCount, m.currentCount + steps);
				if (m.currentCount >= m.targetCount)
				{
					m.state = (int)GPGQuestMilestoneState.COMPLETED_NOT_CLAIMED;
					quest.state = (int)GPGQuestState.COMPLETED;
					GPGManager.QuestCompleted(quest.Copy());
				}
			}
		}

		public static void claimQuestMilestone(string questId, string milestoneId)
		{
			if (!signedIn)
				return;
			var quest = Quests.Find(q => q.questId == questId);
			if (quest == null || quest.currentMilestone == null || quest.currentMilestone.questMilestoneId != milestoneId
				|| quest.currentMilestone.stateEnum != GPGQuestMilestoneState.COMPLETED_NOT_CLAIMED)
				return;
			var claimed = quest.currentMilestone.Copy();
			quest.currentMilestone.state = (int)GPGQuestMilestoneState.CLAIMED;
			AnswerNextFrame(() => GPGManager.QuestClaimed(claimed));
		}

		/// <summary>
		/// The time scope and personalWindow are ignored: every stored score that passes the social
		/// filter comes back, ranked from 1 by descending value, and that rank is written into the
		/// stored scores themselves; Play Games ranks within the asked time scope.
		/// </summary>
		public static void loadScoresForLeaderboard(string leaderboardId, GPGLeaderboardTimeScope timeScope, bool isSocial, bool personalWindow)
		{
			List<GPGScore> scores;
			if (!signedIn || !Leaderboards.TryGetValue(leaderboardId, out scores))
			{
				string error = signedIn ? "Leaderboard not found" : "Not signed in";
				AnswerNextFrame(() => GPGManager.ScoresFailed(leaderboardId, error));
				return;
			}
			var result = new List<GPGScore>();
			foreach (var s in scores)
			{
				if (!isSocial || s.isSocial)
					result.Add(s);
			}
			result.Sort((a, b) => b.value.CompareTo(a.value));
			for (int i = 0; i < result.Count; i++)
				result[i].rank = i + 1;
			AnswerNextFrame(() => GPGManager.ScoresLoaded(result));
		}
	}
}
