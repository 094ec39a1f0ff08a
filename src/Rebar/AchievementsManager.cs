/*
 * Wraps Google Play Games achievement calls made through the Prime31 plugin and keeps a lazily
 * loaded, id-keyed cache of AchievementMetadata built from the native metadata. Unlock and
 * increment calls mark the cached entry Completed before sending their request. The native
 * unlock-succeeded callback then checks that flag to decide whether to raise AchievementUnlocked.
 * A successful authentication drops the cache so the next lookup reloads it, and the methods that
 * contact the service do nothing unless GameServices reports the player signed in.
 */
using System;
using Prime31;
using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar
{
    public static class AchievementsManager
    {
        /// <summary>
        /// Null until the first lookup and again after each successful authentication;
        /// GetAchievementMetadata refills it on demand.
        /// </summary>
        private static Dictionary<string, AchievementMetadata> nativeAchievements;
        public static event Action<string> AchievementUnlocked;

        static AchievementsManager()
        {
            // The incremental flag from the native event is ignored, so every successful unlock
            // goes through the same completion check.
            Prime31.GPGManager.unlockAchievementSucceededEvent += (id, fromIncrement) => AchievementUnlockComplete(id);
            Prime31.GPGManager.authenticationSucceededEvent += str => nativeAchievements = null;
        }
        
        private static void AchievementUnlockComplete(string achievementID)
        {
            AchievementMetadata data = GetAchievementMetadata().Get(achievementID, null);
            if (data != null)
            {
                // A cached entry not yet flagged Completed suppresses the event, so the event
                // fires only for entries already flagged, such as those sent by UnlockAchievement,
                // which sets the flag before the request.
                if (!data.Completed)
                {
                    return;
                }
            }
            else
            {
                // With no cached entry the event is still raised, after this log line.
                Debug.Log("No metadata loaded for achievement " + achievementID);
            }
            if (AchievementUnlocked != null) { AchievementUnlocked(achievementID); };
        }

        private static Dictionary<string, AchievementMetadata> GetAchievementMetadata()
        {
            if (nativeAchievements == null)
            {
                nativeAchievements = new Dictionary<string, AchievementMetadata>();
                // If two native entries share an id, the later one replaces the earlier.
                foreach (var a in PlayGameServices.getAllAchievementMetadata())
                {
                    nativeAchievements[a.achievementId] = new AchievementMetadata(a);
                }
            }
            return nativeAchievements;
        }

        /// <summary>
        /// Returns the locally cached metadata for the achievement, or null if none is loaded
        /// </summary>
        public static AchievementMetadata GetMetadata(string achievementID)
        {
            return GetAchievementMetadata().Get(achievementID, null);
        }

        /// <summary>
        /// Returns true if this is the FIRST time this has been unlocked (locally)
        /// </summary>
        public static bool UnlockAchievementOnce(string achievementID)
        {
            if (GameServices.IsLoggedIn())
            {
                var data = GetMetadata(achievementID);
                // With no cached entry nothing is sent and false is returned, the same as when the
                // entry is already Completed or the player is signed out.
                if (data != null && !data.Completed)
                {
                    UnlockAchievement(achievementID);
                    return true;
                }
            }
            return false;
        }

        public static void UnlockAchievement(string achievementID)
        {
            if (GameServices.IsLoggedIn())
            {
                var achievementData = GetMetadata(achievementID);
                if (achievementData != null)
                {
                    achievementData.Completed = true;
                }
                PlayGameServices.unlockAchievement(achievementID, true);
            }
        }

        public static void SetOrIncrementAchievementProgress(string achievementID, int stepsToAdd, int totalSteps, int maxSteps)
        {
            if (GameServices.IsLoggedIn())
            {
                var achievementData = GetMetadata(achievementID);
                // Only totalSteps and maxSteps decide completion, and only stepsToAdd is sent; for
                // example, totalSteps 10 with maxSteps 10 flags the entry, while 9 of 10 leaves
                // the flag unchanged.
                if (achievementData != null && totalSteps >= maxSteps)
                {
                    achievementData.Completed = true;
                }

                PlayGameServices.incrementAchievement(achievementID, stepsToAdd);
            }
        }

        public static void MoveBannersToBottom()
        {
            PlayGameServices.setAchievementToastSettings(GPGToastPlacement.BOTTOM_CENTER, 20);
        }

        public static void ShowAchievements()
        {
            if (GameServices.IsLoggedIn())
            {
                Prime31.PlayGameServices.showAchievements();
            }
        }
    }

    public sealed class AchievementMetadata
    {
        /// <summary>
        /// Native state value that counts as unlocked; any other state leaves Completed false.
        /// </summary>
        private const int AchievementStateUnlocked = 0;

        public AchievementMetadata(string achievementID, string name, string description, int points, float percentComplete)
        {
            AchievementID = achievementID;
            Name = name;
            Description = description;
            UnachievedDescription = description;
            Points = points;
            Completed = percentComplete >= 100f;
            PercentComplete = percentComplete;
        }

        public AchievementMetadata(GPGAchievementMetadata native)
        {
            AchievementID = native.achievementId;
            Name = native.name;
            string desc = native.achievementDescription;
            Description = desc;
            UnachievedDescription = desc;
            // The integer conversion truncates, so an xpValue of 1050 gives 10 points.
            Points = (int)(native.xpValue / 100);
            Completed = native.state == AchievementStateUnlocked;
            if (native.numberOfSteps > 0)
            {
                // Incremental achievements take their percentage from steps, so 3 of 5 steps gives
                // 60; all others get 100 or 0 from the unlocked state.
                PercentComplete = 100f * native.completedSteps / native.numberOfSteps;   
            }
            else
            {
                PercentComplete = Completed ? 100 : 0;
            }
        }

        public string AchievementID { get; private set; }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public string UnachievedDescription { get; private set; }

        public int Points { get; private set; }
        public bool Completed { get; set; }
        public float PercentComplete { get; set; }
    }
}
