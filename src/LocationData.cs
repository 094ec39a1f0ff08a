/*
 * Holds per-location saved values: a seed integer and two lists of ulong values that start empty.
 */
using System.Collections.Generic;
using Rebar.Saving;

[System.Serializable]
public class LocationData : ReflectionSerializable
{
    public int PersistenceSeed;
    public List<ulong> CoinsCollected = new List<ulong>();
    public List<ulong> GoatsCollected = new List<ulong>();
}
