/*
 * Picks, replaces, completes and skips the challenges shown for each location, working on the
 * arrays stored in SaveGame.GameData.Challenges. GetActiveChallenges is the entry point: it
 * creates or grows a location's array to ChallengeCount slots and fills empty slots through
 * FillChallenges and ChooseChallenge. Completing or skipping goes through
 * CompleteOrSkipChallengeAndApplyAward or IncrementChallengeLevel, and then through
 * ReplaceChallenge, which empties the slot and refills it. Each challenge's level per location
 * lives in SaveGame.Inventory under the key "ID@location", as an offset from the challenge's
 * InitialLevel.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using Rebar.Saving;
using Rebar.Util;

public class ChallengeManager
{
    private SaveGame SaveGame;

    public ChallengeManager(SaveGame saveGame)
    {
        SaveGame = saveGame;
    }

    public bool IsChallengeInProgress(string challengeID)
    {
        string currentLevel = SaveGame.PreferencesData.CurrentLevel;
        return IsChallengeInProgress(challengeID, currentLevel);
    }

    /// <summary>
    /// Compares IDs in the stored array only; it neither creates nor fills the array, so a location
    /// without an array reports false.
    /// </summary>
    public bool IsChallengeInProgress(string challengeID, string locationID)
    {
        ActiveChallenge[] activeChallenges = SaveGame.GameData.Challenges.ActiveChallenges.Get(locationID, null);
        if (activeChallenges == null)
        {
            return false;
        }

        foreach (ActiveChallenge challenge in activeChallenges)
        {
            if (challenge.ID.Equals(challengeID))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The level is the inventory amount under "ID@location" plus InitialLevel; with InitialLevel 1
    /// and a stored 2, the level is 3.
    /// </summary>
    public int GetChallengeLevel(string challengeID, string locationID)
    {
        Challenge challenge = Catalog.Instance.Challenges.Get(challengeID);

        return SaveGame.Inventory[challengeID + "@" + locationID] + challenge.InitialLevel;
    }

    public void IncrementChallengeLevel(string challengeID, string locationID)
    {
        SaveGame.Inventory.AwardInGame(challengeID + "@" + locationID, 1);
    }

    /// <summary>
    /// Stores the level minus InitialLevel so GetChallengeLevel reads back the given level; setting
    /// 5 with InitialLevel 1 stores 4.
    /// </summary>
    public void SetChallengeLevel(string challengeID, string locationID, int level)
    {
        Challenge challenge = Catalog.Instance.Challenges.Get(challengeID);
        SaveGame.Inventory.OverrideCurrentValue(challengeID + "@" + locationID, level - challenge.InitialLevel);
    }

    public ActiveChallenge[] GetActiveChallenges()
    {
        return GetActiveChallenges(SaveGame.PreferencesData.CurrentLevel);
    }

    public ActiveChallenge[] GetActiveChallenges(string locationID)
    {
        ChallengeData saveData = SaveGame.GameData.Challenges;
        ActiveChallenge[] activeChallenges = saveData.ActiveChallenges.Get(locationID, null);
        int challengeCount = SaveGame.GameData.Challenges.ChallengeCount;

        // A location seen for the first time gets an all-null array of ChallengeCount slots, which
        // the fill below populates.
        if (activeChallenges == null)
        {
            saveData.ActiveChallenges[locationID] = activeChallenges = new ActiveChallenge[challengeCount];
        }

        // ChallengeCount can grow after the array was stored. Array.Resize allocates a new array
        // that keeps the existing entries, so the new array must be put back into the dictionary.
        // Arrays are not shrunk here.
        if (activeChallenges.Length < challengeCount)
        {
            Array.Resize(ref activeChallenges, challengeCount);
            saveData.ActiveChallenges[locationID] = activeChallenges;
        }

        FillChallenges(locationID, activeChallenges, null);

        return activeChallenges;
    }

    private void FillChallenges(string locationID, ActiveChallenge[] activeChallenges, ActiveChallenge otherChallengeToAvoid)
    {
        // If we don't currently have enough challenges, select them now
        for (int index = 0; index < activeChallenges.Length; index++)
        {
            // Slots are filled in order and each choice sees the slots filled before it, so later
            // choices avoid the Variables of earlier ones while candidates remain.
            if (activeChallenges[index] == null)
            {
                Challenge challenge = ChooseChallenge(locationID, activeChallenges, otherChallengeToAvoid);
                int level = GetChallengeLevel(challenge.ID, locationID);
                activeChallenges[index] = new ActiveChallenge(challenge.ID, locationID, level);

                // Record analytics about the selected challenge
                AnalyticsEvents.ChallengeStarted(SaveGame, challenge, locationID);
            }
        }
    }

    public void SkipChallenge(ActiveChallenge skippedChallenge, bool incrementChallengeLevel)
    {
        AnalyticsEvents.ChallengeSkipped(SaveGame, skippedChallenge.Challenge, skippedChallenge.Location, skippedChallenge.Level);

        // Require skipping the final boss challenge to count as a win, since it's so funny to fail the last challenge
        // and also so that the player won't get stuck in a loop of skipping the boss and continuing to play endless runs.
        if (skippedChallenge.Challenge.Boss)
        {
            // A skipped boss is paid out like a completion, with the level increment left to the
            // caller.
            CompleteOrSkipChallengeAndApplyAward(skippedChallenge, incrementChallengeLevel);
        }
        else if (incrementChallengeLevel)
        {
            // Other skips give no award and raise the level only when asked.
            IncrementChallengeLevel(skippedChallenge.ID, skippedChallenge.Location);
        }

        ReplaceChallenge(skippedChallenge);
    }

    public AwardData CompleteChallengeAndApplyAward(ActiveChallenge completedChallenge)
    {
        // Passing true raises the level before the award is applied; the analytics amount is the
        // premium currency of the multiplied award.
        AwardData award = CompleteOrSkipChallengeAndApplyAward(completedChallenge, true);

        // Record analytics about this event
        AnalyticsEvents.ChallengeSucceeded(
            SaveGame, completedChallenge.Challenge, 
            completedChallenge.Location, completedChallenge.Level,
            (int)award.GetCurrency(CurrencyType.Premium).Amount
        );

        return award;
    }

    public void ReplaceChallenge(ActiveChallenge challenge)
    {
        // Going through GetActiveChallenges makes sure the location's array exists and has been
        // grown before the slot is searched.
        ActiveChallenge[] activeChallenges = GetActiveChallenges(challenge.Location);

        int index = System.Array.IndexOf(activeChallenges, challenge);
        if (index > -1)
        {
            //first time boss is skipped or completed, increase number of challenges to 3
            if (activeChallenges[index].Completed && SaveGame.GameData.Challenges.ChallengeCount < ChallengeData.MaxActiveChallengeCount)
            {
                // Raising the count here adds no slot to this array; the extra slot appears on the
                // next GetActiveChallenges call for a location.
                SaveGame.GameData.Challenges.ChallengeCount++;
            }
            activeChallenges[index] = null;
            // Passing the replaced challenge keeps its Variable from being chosen again straight
            // away.
            FillChallenges(challenge.Location, activeChallenges, challenge);
        }
        else
        {
            Debug.LogError("Invalid: challenge was not found in this location. (location=" + challenge.Location + "; id=" + challenge.ID + ")");
        }
    }

    private AwardData CompleteOrSkipChallengeAndApplyAward(ActiveChallenge completedChallenge, bool incrementChallengeLevel)
    {
        if (incrementChallengeLevel)
        {
            IncrementChallengeLevel(completedChallenge.ID, completedChallenge.Location);
        }


        AwardData award = completedChallenge.Reward;
        AwardData finalAward = new AwardData();

        // Check for reward multipliers
        foreach (AwardEntry entry in award)
        {
            // Currency amounts are scaled by the catalog value "Currency.Multiplier", with 1
            // passed as the default, and truncated to int, so 15 with multiplier 1.5 becomes 22.
            // Other entries are copied unchanged.
            AwardEntryCurrency currencyEntry = entry as AwardEntryCurrency;
            if (currencyEntry != null)
            {
                finalAward.Add(new AwardEntryCurrency(
                    currencyEntry.Type,
                    (int)((int)currencyEntry.Amount * Catalog.Instance.GetValue("Currency.Multiplier", null, 1d))
                ));
            }
            else
            {
                finalAward.Add(entry);
            }
        }

        // The scaled award, not the challenge's Reward, is applied and returned.
        finalAward.ApplyAwards(SaveGame, "challenge");

        return finalAward;
    }

    private Challenge ChooseChallenge(string locationID, ActiveChallenge[] activeChallenges, ActiveChallenge otherChallengeToAvoid)
    {
        //First check for scripted (tutorial) challenge
        HashSet<string> alreadySelectedChallengeVariables = new HashSet<string>(activeChallenges.Where(c => c != null).Select(c => c.Challenge.Variable));

        // The Variables already in use, plus the one being replaced, are excluded from both the
        // scripted and the random selection.
        if (otherChallengeToAvoid != null)
        {
            alreadySelectedChallengeVariables.Add(otherChallengeToAvoid.Challenge.Variable);
        }

        // Check for a scripted set of challenges (only used in the tutorial)
        Level level = Catalog.Instance.Inventory.Get<Level>(locationID);
        List<string> scriptedChallengeIDs = (level == null ? null : level.ScriptedChallengeIDs);

        if (scriptedChallengeIDs != null)
        {
            // Counts occurrences of each ID in the scripted list: the n-th occurrence is taken
            // only while the challenge's level is below n. With list [A, B, A] and level 0, A is
            // chosen. Once A reaches level 1, B is next, and the third entry picks A again until A
            // reaches level 2.
            Dictionary<string, int> numTimesIDWasSeen = new Dictionary<string, int>();
            foreach (string challengeID in scriptedChallengeIDs)
            {
                int seenCountToThisPoint = numTimesIDWasSeen.Get(challengeID, 1);

                Challenge challenge = Catalog.Instance.Challenges.Get(challengeID);
                if (challenge != null && !alreadySelectedChallengeVariables.Contains(challenge.Variable) &&
                    GetChallengeLevel(challengeID, locationID) < seenCountToThisPoint)
                {
                    return challenge;
                }

                numTimesIDWasSeen[challengeID] = seenCountToThisPoint + 1;
            }
        }

        //No scripted challenge left; find a random candidate.
        EvaluatorVariables context = new EvaluatorVariables();
        SaveGame.AddToContext(context);

        // The random pool holds challenges whose Available value is non-zero in the save game's
        // context, that are not scripted-only, that use no excluded Variable, and that are allowed
        // in this location.
        List<Challenge> candidateChallenges = Catalog.Instance.Challenges.Where(
            c => c.Available(context) != 0 && // Available for selection in this context, and ...
                !c.ScriptedOnly && // Not only available for scripted challenges, and ...
                !alreadySelectedChallengeVariables.Contains(c.Variable) && // Not already selected for this run, and ...
                (c.LevelRestriction == null || c.LevelRestriction.Contains(locationID)) // Within the level restriction for the current level
            ).ToList();

        // If there is no boss in the challenges that are in progress and there is a boss awaiting selection, do that now.
        if (!activeChallenges.Where(c=>c != null).Any(c=>c.Challenge.Boss))
        {
            // With no boss among the filled slots, the first boss in catalog order from the pool
            // is taken before any level-based choice.
            List<Challenge> bosses = candidateChallenges.Where(c=>c.Boss).ToList();
            if(bosses.Count > 0)
            {
                return bosses[0];
            }
        }

        // With an empty pool the filters are dropped and any catalog challenge may be returned at
        // random; null is returned only when the catalog has none.
        if (candidateChallenges.Count == 0)
        {
            Challenge[] allChallenges = Catalog.Instance.Challenges.ToArray();
            if (allChallenges.Length == 0)
            {
                Debug.LogError("NO challenges defined! This is really bad; the game won't work at all.");
                return null;
            }
            else
            {
                return allChallenges.RandomElement();
            }
        }
        else // Select only from available challenges that are the lowest level challenges available
        {
            // Sorting by level ascending and keeping the leading run of equal levels picks among
            // the least-advanced challenges. Levels A=2, B=1, C=1 leave B and C, and one of them
            // is chosen at random.
            candidateChallenges.Sort((c1, c2) =>
                GetChallengeLevel(c1.ID, locationID) - GetChallengeLevel(c2.ID, locationID)
            );

            int firstLevel = GetChallengeLevel(candidateChallenges[0].ID, locationID);

            Challenge[] candidates = candidateChallenges.TakeWhile(c => GetChallengeLevel(c.ID, locationID) == firstLevel).ToArray();
            return candidates.RandomElement();
        }
    }
}
