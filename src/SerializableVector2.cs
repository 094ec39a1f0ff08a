using System;

/// <summary>
/// A 2D vector that plain .NET serialization can store (UnityEngine.Vector2 is not marked
/// serializable), for saved settings and node-graph positions.
/// </summary>
[Serializable]
public struct SerializableVector2
{
    public float x;
    public float y;

    public SerializableVector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }
}
