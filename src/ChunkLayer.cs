/*
 * Holds one layer's chunk objects and background and foreground objects in left-to-right lists,
 * together with data indices for the range in use. The Left and Right getters return the first or
 * last entry of a list, or null when it is empty or missing.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChunkLayer {
    public ChunkDataPool DataPool;
    public List<ChunkGameObject> ObjectPool = new List<ChunkGameObject>();
    public List<GameObject> BackgroundPool = new List<GameObject>();
    public List<GameObject> ForegroundPool = new List<GameObject>();

    /// <summary>
    /// The data indices start at -1 and 0, the values Reset restores.
    /// </summary>
    public int LeftDataIndex = -1;
    public int RightDataIndex = 0;//The farthest data 

    public ChunkGameObject RightGameChunk { 
        get { 
            if(ObjectPool == null || ObjectPool.Count == 0) {
                return null;
            }
            return ObjectPool[ObjectPool.Count - 1];
        } 
    }
    public ChunkGameObject LeftGameChunk { 
        get { 
            if(ObjectPool == null || ObjectPool.Count == 0) {
                return null;
            }
            return ObjectPool[0]; 
        } 
    }
    public GameObject RightBackgroundChunk {
        get {
            if(BackgroundPool == null || BackgroundPool.Count == 0) {
                return null;
            }
            return BackgroundPool[BackgroundPool.Count - 1];
        }
    }
    public GameObject LeftBackgroundChunk {
        get {
            if(BackgroundPool == null || BackgroundPool.Count == 0) {
                return null;
            }
            return BackgroundPool[0];
        }
    }
    public GameObject RightForegroundChunk {
        get {
            if(ForegroundPool == null || ForegroundPool.Count == 0) {
                return null;
            }
            return ForegroundPool[ForegroundPool.Count - 1];
        }
    }
    public GameObject LeftForegroundChunk {
        get {
            if(ForegroundPool == null || ForegroundPool.Count == 0) {
                return null;
            }
            return ForegroundPool[0];
        }
    }

    /// <summary>
    /// Clears the lists and restores the starting indices; the GameObjects the lists referenced are
    /// not destroyed here.
    /// </summary>
    public void Reset() {
        ObjectPool.Clear();
        BackgroundPool.Clear();
        ForegroundPool.Clear();
        LeftDataIndex = -1;
        RightDataIndex = 0;
    }

}
