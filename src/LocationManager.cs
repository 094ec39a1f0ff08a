/*
 * Hands out per-level LocationData from the save's location collection, creating and storing an
 * empty entry the first time a level ID is requested, so callers never get null.
 */
using UnityEngine;
using ProtoBuf;
using Rebar;
using Rebar.Util;

public class LocationManager
{
    private LocationDataCollection locationDatas;
    private PreferencesData preferences;

    public LocationManager(SaveGame saveGame)
    {
        this.locationDatas = saveGame.GameData.LocationCollection;
        this.preferences = saveGame.PreferencesData;
    }

	public LocationData GetLocationData(string levelID)
	{
        LocationData result;
        if (!locationDatas.Data.TryGetValue(levelID, out result))
        {
            locationDatas.Data[levelID] = result = new LocationData();
        }
        return result;
	}

    public LocationData GetCurrentLocationData()
    {
        // The level ID comes from preferences.CurrentLevel.
        return GetLocationData(preferences.CurrentLevel);
    }
}
