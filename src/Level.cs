/*
 * Reads a level's catalog entry from a dictionary, keeping null for missing strings and false for
 * missing flags.
 */
using Rebar.Config;
using Rebar.Util;
using System.Collections.Generic;
using System.Linq;

public class Level : InventoryItem
{
    public const string DefaultLevelID = "TutorialLevel";
    public const string AfterTutorialLocationID = "ThiefRiverFallsLevel";

    public string AssetBundleName;
    public string LandPrefab;
    public string BackgroundPrefab;
    public string LeaderboardID;
    public string UnlockDescription;
    public SoundOverrideSet Sounds;
    public bool IsTutorial;
    public bool IsExploreLevel;

    public List<string> ScriptedChallengeIDs;

    public Level(Dictionary<string, object> dict, int index)
        : base(dict, index)
    {
        AssetBundleName = dict.Get("assetBundle", (string)null);
        LandPrefab = dict.Get("landPrefab", (string)null);
        BackgroundPrefab = dict.Get("backgroundPrefab", (string)null);
        LeaderboardID = dict.Get("leaderboardID", (string)null);
        UnlockDescription = dict.Get("unlockDescription", (string)null);
        // Sounds is always created, even when the entry has no sounds dictionary and null is
        // passed in.
        Sounds = new SoundOverrideSet(dict.Get("sounds", (Dictionary<string, object>)null));
        IsTutorial = dict.Get("isTutorial", false);
        IsExploreLevel = dict.Get("exploreLevel", false);

        // ScriptedChallengeIDs stays null rather than empty when the list is absent, so readers
        // must check for null; each entry is converted to an invariant string.
        var scripted = dict.GetList("scriptedChallenges");
        if (scripted != null)
            ScriptedChallengeIDs = new List<string>(scripted.Select(s => s.ToStringInvariant()));
    }
}
