/*
 * Reports outing and challenge events to analytics. The public entry points collect parameters,
 * some of them Item values, into one shared dictionary and pass it to LogEvent. LogEvent copies
 * that dictionary into two per-target dictionaries. It replaces Item values with string IDs for
 * the Google/Facebook target and with numeric IDs for the Unity target, then sends both events and
 * a Google console event with a count of one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Analytics;
using Rebar.Config;

public class AnalyticsEvents
{
	/// <summary>
	/// These integer values are sent as the "ending" parameter of a finished outing, so renumbering
	/// them changes the reported data.
	/// </summary>
	public enum GameOverReasons
	{
		OutOfGas = 1,
		PlayerEnded = 2,
		Crashed = 3,
		Pit = 4,
		Water = 5,
		Lava = 6
	}
	public static void OutingStarted(SaveGame game)
	{
		// A distance of -1 and a null reason keep the end-only fields out of the start event.
		LogOuting("Outing Started", game, -1, false, null);
	}
	
	public static void OutingFinished(SaveGame game, int distance, bool usedFuelMulligan, GameOverReasons reason)
	{
		LogOuting("Outing Finished", game, distance, usedFuelMulligan, reason);
	}

	private static void LogOuting(string eventName, SaveGame game, int distance, bool usedFuelMulligan, GameOverReasons? reason)
	{
		var db = Catalog.Instance.Inventory;
		var level = db.Get(game.PreferencesData.CurrentLevel);
		var sled = db.Get(game.PreferencesData.CurrentSled);
		var skin = db.Get(game.Prefs.SelectedSledSkin);
		var character = db.Get(game.Prefs.CurrentGear);
		var parameters = new Dictionary<string, object>() {
			{ "location", level },
			{ "sled", sled },
			{ "skin", skin },
			{ "character", character }
		};
		// Both conditions must hold, so a finished outing with a negative distance logs no
		// distance, ending or mulligan.
		if(distance >= 0 && reason != null)
		{
			parameters["distance"] = distance;
			parameters["ending"] = (int)reason;
			parameters["fuelmulligan"] = usedFuelMulligan ? 1 : 0;
		}
		// The action is the level's ID and the amount is always 1.
		LogEvent(eventName, level.ID, RebarAnalyticsEvents.ProductionOrTest(), 1, parameters);
	}

	public static void ChallengeStarted(SaveGame game, Challenge challenge, string location)
	{
		// Reports the player's current level for this challenge at this location; the award of 0
		// leaves out the award parameter.
		int level = game.Challenges.GetChallengeLevel(challenge.ID, location);
		
		LogChallengeEvent("Challenge Started", game, challenge, location, level, 0);
	}
	
	public static void ChallengeSucceeded(SaveGame game, Challenge challenge, string location, int levelOfChallengeCompletedStartingAt0, int currencyAward)
	{
		LogChallengeEvent("Challenge Succeeded", game, challenge, location, levelOfChallengeCompletedStartingAt0, currencyAward);
	}
	
	public static void ChallengeSkipped(SaveGame game, Challenge challenge, string location, int levelOfChallengeSkippedStartingAt0)
	{
		LogChallengeEvent("Challenge Skipped", game, challenge, location, levelOfChallengeSkippedStartingAt0, 0);
	}
	
	private static void LogChallengeEvent(string eventName, SaveGame game, Challenge challenge, string location, int challengeLevel, int currencyAward)
	{
		var db = Catalog.Instance.Inventory;
		var locationItem = db.Get(location);
		var parameters = new Dictionary<string, object>() {
			{ "challenge", challenge },
			{ "location", locationItem },
			{ "level", challengeLevel }
		};
		
		// Only positive awards are included, so a zero or negative award sends no "award" key.
		if(currencyAward > 0)
		{
			parameters["award"] = currencyAward;
		}
		
		// The label is the raw location string rather than its item, and the amount carries the
		// challenge level.
		LogEvent(eventName, challenge.ID, location, challengeLevel, parameters);
	}
	
	private static void LogEvent(string eventName, string action, string label, long amount, Dictionary<string, object> sharedParameters, Dictionary<string, object> nonUnityParameters = null, Dictionary<string, object> unityParameters = null)
	{
		if(unityParameters == null)
		{
			unityParameters = new Dictionary<string, object>();
		}
		if(nonUnityParameters == null)
		{
			nonUnityParameters = new Dictionary<string, object>();
		}
		// Shared keys only fill gaps, so a key already present in a per-target dictionary keeps
		// its own value.
		foreach(var pair in sharedParameters)
		{
			if(!unityParameters.ContainsKey(pair.Key))
			{
				unityParameters[pair.Key] = pair.Value;
			}
			if(!nonUnityParameters.ContainsKey(pair.Key))
			{
				nonUnityParameters[pair.Key] = pair.Value;
			}
		}
		
		// Keys are copied to an array first because assigning through the dictionary while
		// enumerating its live Keys collection would throw.
		foreach(var key in nonUnityParameters.Keys.ToArray())
		{
			var item = nonUnityParameters[key] as Item;
			if(item != null)
			{
				nonUnityParameters[key] = item.ID;
			}
		}
		foreach(var key in unityParameters.Keys.ToArray())
		{
			var item = unityParameters[key] as Item;
			if(item != null)
			{
				unityParameters[key] = item.NumericID;
			}
		}

		// Only the Google/Facebook event gets action, label and amount; the Unity event carries
		// only its parameters.
		EventParameters parameters = new EventParameters(AnalyticsTarget.GoogleFacebook, eventName);
		parameters.Action = action;
		parameters.Label = label;
		parameters.Amount = amount;
		parameters.Parameters = nonUnityParameters;
		AnalyticsManager.LogEvent(parameters);
		
		parameters = new EventParameters(AnalyticsTarget.Unity, eventName);
		parameters.Parameters = unityParameters;
		AnalyticsManager.LogEvent(parameters);

		RebarAnalyticsEvents.SendGoogleConsoleEvent(eventName, 1);
	}
	
	
}
