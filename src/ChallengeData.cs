/*
 * Holds saved challenge state: how many challenge slots each location gets, the active challenges
 * per location, and per-challenge counts. Validate nulls out any slot whose challenge cannot be
 * resolved.
 */
using Rebar.Saving;
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class ChallengeData : ReflectionSerializable
{
    public const int MaxActiveChallengeCount = 3;

    /// <summary>
    /// Starts at one slot; ChallengeManager raises it up to MaxActiveChallengeCount.
    /// </summary>
    [TrivialValue(1)]
    public int ChallengeCount = 1;

    [SerializeField]
    public Dictionary<string, ActiveChallenge[]> ActiveChallenges = new Dictionary<string, ActiveChallenge[]>();

    public Dictionary<string, int> ChallengeCounts = new Dictionary<string, int>();

    public override bool Validate()
    {
        if (!base.Validate())
        {
            return false;
        }

        //remove corrupted challenges
        foreach (KeyValuePair<string, ActiveChallenge[]> levelChallenge in ActiveChallenges)
        {
            for (int i = 0; i < levelChallenge.Value.Length; i++)
            {
                if (levelChallenge.Value[i].Challenge == null)
                {
                    UnityEngine.Debug.LogWarning("Unknown challenge \"" + levelChallenge.Value[i].ID + "\". Removing this challenge so that a new challenge can be selected.");
                    // The key stays and the slot becomes null, so the next GetActiveChallenges
                    // call fills it with a new choice.
                    levelChallenge.Value[i] = null;
                }
            }
        }

        return true;
    }
}
