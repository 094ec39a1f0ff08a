/*
 * Supplies the level-specific rules that the generic `LevelDownloadManager` needs: which levels
 * ship locally, which come from extra bundles built with the app, the asset that identifies a
 * level, and the bundle and content paths. One instance is created lazily on first access to
 * `Instance`.
 */
using System;
using UnityEngine;
using Rebar.Util;

public class ObleViaLevelDownloadManager : LevelDownloadManager<Level>
{
    const string VersionSeparator = "v2/";

    // MARK: Singleton



    static ObleViaLevelDownloadManager instance = null;
    ObleViaLevelDownloadManager ()
    {

    }
    public static ObleViaLevelDownloadManager Instance 
    {
        get 
        {
            if ( instance == null )
            {
                instance = new ObleViaLevelDownloadManager();
            }
            return instance;
        }
    }
    
    protected override bool IsLocal(Level level) {
        // A null or empty bundle name means the level needs no download.
        return string.IsNullOrEmpty(level.AssetBundleName);
    }

    protected override bool IsLocalDeferred(Level level) {
        // A level counts as deferred only when it names a bundle and that bundle's
        // "levels/"-prefixed name is listed in `BuildInfo.ExtraBundles`.
        return !string.IsNullOrEmpty(level.AssetBundleName) && Array.IndexOf(BuildInfo.ExtraBundles, BundleName(level)) >= 0;
    }

    protected override string LevelIdentifyingAsset(Level level) {
        return level.LandPrefab;
    }

    protected override string BundleName(Level level) {
        return "levels/" + level.AssetBundleName;
    }

    protected override string ContentName(Level level) {
        // The content path inserts the version segment, so a bundle named "forest" gives
        // "levels/v2/forest" here but "levels/forest" from `BundleName`.
        return "levels/" + VersionSeparator + level.AssetBundleName;
    }

    protected override bool LevelsAreScenes() {
        return false;
    }
}
