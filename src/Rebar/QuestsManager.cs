/*
 * Keeps a cache of Play Games quests keyed by quest id and turns native quest callbacks into .NET
 * events. The static constructor subscribes to GPGManager events and requests a load, whose result
 * replaces AllQuests. Later callbacks change those cached quest objects so that accept, progress,
 * completion and claim show up locally before the next reload. Public calls do nothing unless
 * GameServices reports a signed-in player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rebar.Util;
using Prime31;

namespace Rebar
{
	public static class QuestsManager
	{
		/// <summary>
		/// Empty until the first load completes, so lookups by id fail before then.
		/// </summary>
		public static Dictionary<string, GPGQuest> AllQuests;

		public static event EventHandler<QuestEventArgs> QuestAccepted;
		public static event EventHandler<QuestEventArgs> QuestCompleted;
		public static event EventHandler<QuestEventArgs> QuestClaimed;
		public static event EventHandler QuestsLoaded;
		
		/// <summary>
		/// Runs once, on first use of the class, and also queues a reload on each resume.
		/// </summary>
		static QuestsManager()
		{
			AllQuests = new Dictionary<string, GPGQuest>();
			
			GPGManager.questListLauncherAcceptedQuestEvent += OnQuestAccepted;
			GPGManager.questClaimedRewardsForQuestMilestoneEvent += OnQuestClaimedRewards;
			GPGManager.questCompletedEvent += OnQuestCompleted;
			GPGManager.allQuestsLoadedEvent += OnQuestsLoaded;

			Aragog.Instance.OnResume += PlayGameServices.loadAllQuests;

			PlayGameServices.loadAllQuests();
		}

		private static void OnQuestAccepted( GPGQuest quest )
		{
			// Only an OPEN quest becomes ACCEPTED; the event fires whatever the prior state, with
			// the quest as sender.
			if( quest.stateEnum == GPGQuestState.OPEN )
			{
				quest.state = (int)GPGQuestState.ACCEPTED;
			}

			if( QuestAccepted != null )
			{
				QuestAccepted( quest, new QuestEventArgs( quest.questId, quest.name, quest.questDescription, quest.currentMilestone.rewardData ) );
			}
		}

		private static void OnQuestsLoaded( List<GPGQuest> quests )
		{
			// Replaces the whole cache, so quest objects from an earlier load stop being updated;
			// duplicate quest ids make ToDictionary throw.
			AllQuests = quests.ToDictionary( q => q.questId );

			if( QuestsLoaded != null )
			{
				QuestsLoaded( typeof( QuestsManager ), EventArgs.Empty );
			}
		}

		private static void OnQuestClaimedRewards( GPGQuestMilestone milestone )
		{
			if( milestone.stateEnum == GPGQuestMilestoneState.CLAIMING )
			{
				milestone.state = (int)GPGQuestMilestoneState.CLAIMED;
			}

			if( QuestClaimed != null )
			{
				GPGQuest quest;
				// The cached quest takes the claimed milestone only when a handler is attached and
				// the id is cached.
				if( AllQuests.TryGetValue( milestone.questId, out quest ) )
				{
					quest.currentMilestone = milestone;
					QuestClaimed( quest, new QuestEventArgs( quest.questId, quest.name, quest.questDescription, milestone.rewardData ) );
				}
			}
		}

		private static void OnQuestCompleted( GPGQuest quest )
		{
			if( quest.stateEnum == GPGQuestState.ACCEPTED )
			{
				quest.state = (int)GPGQuestState.COMPLETED;
			}

			if( QuestCompleted != null )
			{
				QuestCompleted( quest, new QuestEventArgs( quest.questId, quest.name, quest.questDescription, quest.currentMilestone.rewardData ) );
			}
		}

		/// <summary>
		/// Reports progress to the service, then mirrors it on cached accepted quests whose current
		/// milestone tracks this event.
		/// </summary>
		public static void IncrementEvent( string eventId, int steps )
		{
			if( GameServices.IsLoggedIn() )
			{
				PlayGameServices.incrementEvent( eventId, steps );
				
				foreach( var quest in AllQuests.Values )
				{
					if( quest.stateEnum == GPGQuestState.ACCEPTED && quest.currentMilestone.eventId == eventId )
					{
						// Caps progress at the target: with count 8 and target 10, 5 steps gives
						// 10, and 2 steps also gives 10 through the else branch.
						if( ( quest.currentMilestone.currentCount + steps ) > quest.currentMilestone.targetCount )
						{
							quest.currentMilestone.currentCount = quest.currentMilestone.targetCount;
						}
						else
						{
							quest.currentMilestone.currentCount += steps;
						}
					}
				}
			}
		}

		public static void RefreshQuests()
		{
			if( GameServices.IsLoggedIn() )
			{
				PlayGameServices.loadAllQuests();
			}
		}

		public static void ClaimQuestReward( string questId )
		{
			GPGQuest quest;

			// A quest missing from the cache, such as before the first load, is never claimed.
			if( GameServices.IsLoggedIn() && AllQuests.TryGetValue( questId, out quest ) )
			{
				PlayGameServices.claimQuestMilestone( questId, quest.currentMilestone.questMilestoneId );
			}
		}

		public static void ShowQuests()
		{
			if( GameServices.IsLoggedIn() )
			{
				PlayGameServices.showQuestList();
			}
		}

		public static bool IsSupported
		{
			get { return true; }
		}

		public static void AcceptQuest( string questId )
		{
			if( GameServices.IsLoggedIn() )
			{
				AndroidJavaObject activityObject = PlayGameServices.NativePlugin;
				
				// The native helper gets the activity, the quest id and a one-shot callback; on
				// success with a cached id, the callback goes through OnQuestAccepted so state and
				// event match the launcher path.
				AndroidJavaObject acceptObject = new AndroidJavaObject( "com.valdarel.unityjavabridge.QuestAccepter", new object[] { activityObject, questId, Aragog.Instance.RegisterOneShotCallback(
				result => 
				{
					if( result.GetValueType<bool>( "success", false ) )
					{
						var id = result.Get<string, string, object>( "questId", null );
						
						if( AllQuests.ContainsKey( id ) )
						{
							GPGQuest quest = AllQuests[id];
							OnQuestAccepted( quest );
						}
					}
				})} );
			}
		}
	}
	
	public sealed class QuestEventArgs : EventArgs
	{
		public readonly string QuestID;
		public readonly string Name;
		public readonly string Description;
		public readonly string AwardData;

		public QuestEventArgs( string questID, string name, string description, string awardData )
		{
			QuestID = questID;
			Name = name;
			Description = description;
			AwardData = awardData;
		}
	}
}
