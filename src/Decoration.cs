/*
 * Base for level decorations: it holds the game controller and tells whether a touching object
 * belongs to the current sled or its rider.
 */
using UnityEngine;

public class Decoration : MonoBehaviour
{
    private GameSceneController gameSceneController;

    public GameSceneController Controller
    {
        get { return gameSceneController; }
        set { gameSceneController = value; }
    }

    /// <summary>
    /// Empty hook for subclasses.
    /// </summary>
    public virtual void GeneratedWithChunk(ChunkGameObject chunk)
    {
    }

    public enum ObjectType
    {
        Unknown,
        Sled,
        Rider
    }

    /// <summary>
    /// Only layer 8 objects are looked up; the walk goes up the parent chain, and the first
    /// ancestor matching the sled or rider transform decides, with the sled checked first at each
    /// level.
    /// </summary>
    public ObjectType GetObjectType(GameObject go)
    {
        if (go.layer == 8)
        {
            var current = go.transform;
            var sdata = Controller.SnowmobileController.CurrentData;
            var sled = sdata.transform;
            var rider = sdata.Rider.transform;
            do
            {
                if (current == sled)
                {
                    return ObjectType.Sled;
                }
                if (current == rider)
                {
                    return ObjectType.Rider;
                }

                current = current.parent;

            } while (current != null);
        }

        return ObjectType.Unknown;
    }
}
