using System.Collections.Generic;
using Rebar.Saving;

/// <summary>
/// Starts empty. A location has no entry until one is added.
/// </summary>
[System.Serializable]
public class LocationDataCollection : ReflectionSerializable
{
    /// <summary>
    /// Dictionary of location names to data for that location
    /// </summary>
    public Dictionary<string, LocationData> Data = new Dictionary<string, LocationData>();
}
