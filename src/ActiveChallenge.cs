/*
 * Tracks one player's instance of a catalog challenge at a given level. It looks up the catalog
 * Challenge by ID on first use. It evaluates the goal, the notify interval and the premium reward
 * expressions with the variable level bound to Level. It measures progress by reading the
 * challenge's variable from a caller-supplied EvaluatorVariables context. SetActive brackets each
 * run, banking multi-run progress into PastProgress and counting Tries, while CheckFailed and
 * CheckCompleted latch the Failed and Completed flags. Completed is the one field not marked
 * DoNotSerialize; the cached values are rebuilt on demand.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Rebar;
using Rebar.Config;
using Rebar.Util;
using Rebar.Changelist;
using Rebar.Saving;

[Serializable] 
public class ActiveChallenge : IEquatable<ActiveChallenge>
{
	public bool Completed = false;
	
	/// <summary>
	/// Set by CheckFailed and cleared only when SetActive activates the challenge, so a failure
	/// lasts for the rest of the run.
	/// </summary>
	[DoNotSerialize]
	public bool Failed = false;
	
	#region Private
	
	[DoNotSerialize]
	private EvaluatorExpression failureExpression;
	[DoNotSerialize]
	private bool active = false;
	
	[DoNotSerialize]
	private double goalAmount;
	[DoNotSerialize]
	private double progressNotifyInterval;

	[DoNotSerialize]
	private Challenge challenge;
	
	[DoNotSerialize]
	private AwardData reward;
	
	#endregion
	
	private ActiveChallenge() 
	{

	}
	
	#region Properties
	
	public ActiveChallenge(string challengeID, string locationID, int level)
	{
		ID = challengeID;
		Location = locationID;
		Level = level;
	}
	
	public string ID {get; private set;}
	public int Level { get; private set; }
	public double PastProgress { get; set; }
	public int Tries { get; set; }
	public string Location {get; private set;}
	public Challenge Challenge
	{
		get
		{
			if (challenge == null)
				challenge = Catalog.Instance.Challenges.Get(ID);
			
			return challenge;
		}		
	}
	
	public AwardData Reward {
		get {
			if(reward == null) {
				var levelContext = new EvaluatorVariables();
				levelContext.Add("level", Level);
		
				var rawRewards = new Dictionary<string, object>();
				// Premium entries (key prm or Premium) hold expression strings evaluated at Level;
				// every other entry is passed through unchanged, and the built AwardData is
				// cached.
				foreach(var rewardType in Challenge.Reward.Keys) {
					if(rewardType.Equals("prm") || rewardType.Equals("Premium")) {
						bool containsRandomness;
						var award = ExpressionParser.ParseInfixToFunction(Challenge.Reward.Get(rewardType, "0"), out containsRandomness);
						rawRewards[rewardType] = award(levelContext);
					} else {
						rawRewards[rewardType] = Challenge.Reward[rewardType];
					}
				}
				
				reward = AwardDataParser.Instance.ConstructFromDictionary(rawRewards);
			}
			
			return reward;
		}
	}
	
	public string DisplayText {
		get {
			return string.Format(Challenge.DisplayText, GoalAmount);
		}
	}
	
	#endregion
	
	#region IEquatable
	
	public override bool Equals (object obj)
	{
		if(obj == null)
			return false;
		if(obj is ActiveChallenge)
			return Equals((ActiveChallenge) obj);
		else
			return false;
	}
	
	public bool Equals(ActiveChallenge other)
	{
		// Compares the same four fields that GetHashCode mixes, so equal instances hash alike.
		return ID.Equals(other.ID) && 
			   Level == other.Level && 
			   other.Completed == Completed && 
			   other.PastProgress == PastProgress;
	}
	
	public override int GetHashCode ()
	{
		return ((ID.GetHashCode() * 3 + Level) * 5 + (Completed ? 1 : 0)) * 11 + PastProgress.GetHashCode ();
	}
	
	#endregion
	
	/// <summary>
	/// Example: PastProgress 5 plus 3 from the current run gives 8 while active or for a single-run
	/// challenge; an inactive multi-run challenge reports 5 here, since SetActive(false) has
	/// already added the run into PastProgress.
	/// </summary>
	public double GetProgress(EvaluatorVariables context)
	{
		var progress = PastProgress;
		if(active || !Challenge.MultipleRun)
			progress += GetProgressFromCurrentRun(context);
		return progress;
	}
	
	public void SetActive(EvaluatorVariables context, bool newActive)
	{
		// Only a real change of state acts: deactivating banks the run for multi-run challenges
		// and counts a try, and activating clears Failed for the new run.
		if(active != newActive) {
			active = newActive;
			if(Challenge.MultipleRun && !newActive)
				PastProgress += GetProgressFromCurrentRun(context);
			if(!newActive)
				++Tries;
			else
				Failed = false;
		}
	}
	
	private double GetProgressFromCurrentRun(EvaluatorVariables context)
	{
		return context.GetValue(challenge.Variable, ref context);
	}
	
	public double GoalAmount {
		get {
			// Zero doubles as not yet computed, so a goal that evaluates to 0 is evaluated again
			// on every read.
			if(goalAmount == 0) {
				var levelContext = new EvaluatorVariables();
				levelContext.Add("level", Level);

				goalAmount = ExpressionParser.ParseInfixToExpression(Challenge.Amount).GetValue(levelContext);
			}
			return goalAmount;
		}
	}

	public double ProgressNotifyInterval {
		get {
			if(progressNotifyInterval == 0) {
				var levelContext = new EvaluatorVariables();
				levelContext.Add("level", Level);

				progressNotifyInterval = ExpressionParser.ParseInfixToExpression(Challenge.ProgressNotifyInterval).GetValue(levelContext);
			}
			return progressNotifyInterval;
		}
	}
	
	public bool CheckCompleted(EvaluatorVariables context)
	{
		// Completed latches and is never cleared here, and a challenge that has failed cannot
		// complete.
		if (!CheckFailed(context) && !Completed && GetProgress (context) >= GoalAmount) {
			Completed = true;
		}

		return Completed;
	}

	public bool CheckFailed(EvaluatorVariables context)
	{
		if(Completed) {
			return false;
		}

		if(Failed) {
			return true;
		}

		// level is bound in the shared context only for the failure evaluation and removed
		// afterwards.
		context.Add ("level", Level);
		if(failureExpression == null) {
			failureExpression = ExpressionParser.ParseInfixToExpression(Challenge.Failed);
			// An expression that cannot be parsed is logged and replaced by the constant 0, which
			// never fails.
			if(failureExpression == null) {
				Debug.LogError("\"" + Challenge.Failed + "\" is not a valid expression.");
				failureExpression = ExpressionParser.ParseRPNToExpression("0");
			}
		}

		Failed = failureExpression.GetValue(context).IsNonZero();
		context.RemoveVariable("level");

		return Failed;
	}
}
