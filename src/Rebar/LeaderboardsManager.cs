using System;
using System.Collections.Generic;
using Prime31;

namespace Rebar
{
	public enum LeaderboardScope
	{
		Today,
		Week,
		Overall
	}

	public class LeaderboardScore
	{
		public string PlayerID { get; private set; }
		public string DisplayName { get; private set; }
		public long Value { get; private set; }
		public long Rank { get; private set; }

		public LeaderboardScore(GPGScore score)
		{
			PlayerID = score.playerId;
			DisplayName = score.displayName;
			Value = score.value;
			Rank = score.rank;
		}
	}

	/// <summary>
	/// Loads leaderboard scores from Play Game Services. The service answers requests in order, so
	/// each answer goes to the oldest waiting request. Without a signed-in player the callback gets
	/// null at once, as it does when loading fails.
	/// </summary>
	public static class LeaderboardsManager
	{
		private static readonly Queue<Action<List<LeaderboardScore>>> pendingLoads = new Queue<Action<List<LeaderboardScore>>>();

		static LeaderboardsManager()
		{
			GPGManager.loadScoresSucceededEvent += scores =>
			{
				if (pendingLoads.Count > 0)
				{
					pendingLoads.Dequeue()(scores.ConvertAll(s => new LeaderboardScore(s)));
				}
			};
			GPGManager.loadScoresFailedEvent += (leaderboardId, error) =>
			{
				if (pendingLoads.Count > 0)
				{
					pendingLoads.Dequeue()(null);
				}
			};
		}

		public static void LoadScores(string leaderboardID, LeaderboardScope scope, bool friendsOnly, Action<List<LeaderboardScore>> callback)
		{
			if (!PlayGameServices.isSignedIn())
			{
				callback(null);
				return;
			}
			pendingLoads.Enqueue(callback);
			PlayGameServices.loadScoresForLeaderboard(leaderboardID, ToTimeScope(scope), friendsOnly, false);
		}

		private static GPGLeaderboardTimeScope ToTimeScope(LeaderboardScope scope)
		{
			switch (scope)
			{
			case LeaderboardScope.Today:
				return GPGLeaderboardTimeScope.Today;
			case LeaderboardScope.Week:
				return GPGLeaderboardTimeScope.ThisWeek;
			default:
				return GPGLeaderboardTimeScope.AllTime;
			}
		}
	}
}
