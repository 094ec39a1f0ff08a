/*
 * Streams a side-scrolling level as chunks laid end to end around the main camera. Generate (and
 * SetGameController, which also starts the loop) resets all state, reseeds the node prefab,
 * rebuilds three layer containers and renders the first chunks. After that, GenerateTerrainLoop
 * runs every half second: it destroys chunks that drift outside a lead margin and renders new ones
 * at whichever end falls short. GameLayer keeps three parallel lists (game, background and
 * foreground containers) plus left and right data-index counters, and RenderChunk and
 * DestroyChunksOutOfRange must keep these in step. Observers learn of each batch of rendered or
 * destroyed chunks through the notification center under ChunksKey.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;

public class ObleViaLevel : MonoBehaviour
{
    /// <summary>
    /// Number of chunks that Generate renders at once, starting at data index 0, before the loop
    /// takes over.
    /// </summary>
    const int InitialRenderRun = 2;
    /// <summary>
    /// World-unit margin beyond each camera edge. Chunks lying wholly outside it are destroyed, and
    /// new chunks are added until an end chunk reaches it.
    /// </summary>
    const int LeadAmount = 200;
    /// <summary>
    /// Smaller margin. While the outermost chunk does not reach this far past the camera edge, the
    /// next chunk's data is requested with the second argument of GetChunkDataAtIndex set to true,
    /// as Generate does for the first chunks.
    /// </summary>
    const int CriticalLeadAmount = 150;

    public const string ChunksRenderedNotification = "ObleViaLevelChunksRendered";
    public const string ChunksDestroyedNotification = "ObleViaLevelChunksDestroyed";
    public const string ChunksKey = "chunks";

    public bool Deterministic;
    /// <summary>
    /// When Deterministic is false, Reset overwrites this with a fresh seed, so after a reset the
    /// field holds the seed actually in use.
    /// </summary>
    public int RandomSeed;
    public ObleViaNodePrefab LevelPrefab;
    public List<Animator> GameStateAnimators;

    [SerializeField]
    public GameSceneController GameController { get; private set; }

    Transform GameLayerContainer;
    Transform BackgroundLayerContainer;
    Transform ForegroundLayerContainer;

    ChunkLayer GameLayer = new ChunkLayer();

    public void Generate()
    {
        // The loop is cancelled here and restarted at the end only if it was already running, so
        // calling Generate on its own never starts it.
        bool started = IsInvoking("GenerateTerrainLoop");
        if (started)
            CancelInvoke("GenerateTerrainLoop");
        Reset();

        List<ChunkGameObject> chunksRendered = new List<ChunkGameObject>();
        for (int i = 0; i < InitialRenderRun; i++)
        {
            ChunkData data = GameLayer.DataPool.GetChunkDataAtIndex(i, true);
            chunksRendered.Add(RenderChunk(data, this.GameLayer));
        }
        // The payload under ChunksKey is the List<ChunkGameObject> just rendered.
        NotificationCenter.DefaultCenter.PostNotification(ObleViaLevel.ChunksRenderedNotification, 
            this, new Dictionary<string, object> {
                { ObleViaLevel.ChunksKey, chunksRendered }
            });

        if (started)
            StartLoop();
    }
    void StartLoop()
    {
        InvokeRepeating("GenerateTerrainLoop", 0, 0.5f);
    }
    
    /// <summary>
    /// Tears down the old chunks and rebuilds everything the level depends on. It does nothing
    /// without LevelPrefab, which leaves DataPool and the containers as they were.
    /// </summary>
    void Reset()
    {
        if (LevelPrefab == null)
            return;

        if (GameLayer.DataPool != null)
            GameLayer.DataPool.Terminate();
        // Observers are told about the old game chunks before those objects are destroyed below.
        if (GameLayer.ObjectPool.Count > 0)
        {
            NotificationCenter.DefaultCenter.PostNotification(
                ObleViaLevel.ChunksDestroyedNotification, 
                this, new Dictionary<string, object> {
                    { ObleViaLevel.ChunksKey, GameLayer.ObjectPool }
                });
        }
        // DestroyImmediate is needed so that childCount drops at once; with the deferred Destroy
        // this loop would never end.
        while (transform.childCount > 0)
            DestroyImmediate(transform.GetChild(0).gameObject);
        GameLayer.Reset();

        if (Deterministic)
            LevelPrefab.SetRandomSeed(RandomSeed);
        else
            LevelPrefab.SetRandomSeed(RandomSeed = new System.Random().Next());
        LevelPrefab.Reset();
        LevelPrefab.SetContexts(GameController);

        // Per-run helper state is reset here. The two controllers are reset with the current
        // location data, but only when a save game exists.
        PumpkinPatch.Reset();

        if (GameController && GameController.SaveGame != null) {
            LocationData currentLocationData = GameController.SaveGame.LocationDatas.GetCurrentLocationData();
            CatCashController.Instance.Reset(currentLocationData);
            MountainGoatController.Instance.Reset(currentLocationData);
        }

        this.GameLayer.DataPool = new ChunkDataPool(this);

        // The containers may no longer be children of this object, because SetGameController moves
        // all children to GameContent, so they are destroyed through the fields. A container
        // already destroyed by the loop above compares equal to null and is skipped.
        if (GameLayerContainer != null)
            DestroyImmediate(GameLayerContainer.gameObject);
        if (BackgroundLayerContainer != null)
            DestroyImmediate(BackgroundLayerContainer.gameObject);
        if (ForegroundLayerContainer != null)
            DestroyImmediate(ForegroundLayerContainer.gameObject);

        GameLayerContainer = MakeLayerContainer("GameLayer");
        // Background sits at local z 10, foreground at -10 and the game layer at 0; the scale
        // factors set their parallax.
        BackgroundLayerContainer = MakeLayerContainer("BackgroundLayer", LevelPrefab.Level.BackgroundScaleFactor, 10);
        ForegroundLayerContainer = MakeLayerContainer("ForegroundLayer", LevelPrefab.Level.ForegroundScaleFactor, -10);

        // Only the y component of gravity is taken from the configuration; x is kept.
        Vector2 gravity = Physics2D.gravity;
        gravity.y = GameplayConfigurationConstants.Instance.Gravity;
        Physics2D.gravity = gravity;
    }
    /// <summary>
    /// Creates an empty child at local depth z. For any parallaxAmount other than 1 it adds a
    /// Parallax tied to the main camera, with amount -(parallaxAmount - 1) on both axes: 0.5 gives
    /// 0.5, and 1.5 gives -0.5.
    /// </summary>
    Transform MakeLayerContainer(string name, float parallaxAmount = 1, float z = 0)
    {
        GameObject container = new GameObject();
        Transform containerTransform = container.transform;
        containerTransform.parent = transform;
        containerTransform.name = name;
        containerTransform.localPosition = new Vector3(0, 0, z);

        if (parallaxAmount != 1)
        {
            Parallax parallax = container.AddComponent<Parallax>();
            parallax.MovingReference = Camera.main.transform;
            float parallaxValue = -(parallaxAmount - 1);
            parallax.ParallaxAmount = new Vector2(parallaxValue, parallaxValue);
            // Scaling by Vector3.left keeps only the negated x of this object's world position, so
            // (30, 4, 0) becomes (-30, 0, 0).
            parallax.InitialOffset = Vector3.Scale(transform.position, Vector3.left);
        }

        return containerTransform;
    }

    void OnDestroy()
    {
        // Drops every registration this object holds with the default notification center.
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    /// <summary>
    /// Builds a chunk's game, background and foreground containers and has ChunkGameObject generate
    /// the content. It then places the chunk flush against the current end of the layer and records
    /// it in the pools. Prepending decrements LeftDataIndex and appending increments RightDataIndex
    /// by one regardless of data.Index, so callers must pass the neighbouring index.
    /// </summary>
    ChunkGameObject RenderChunk(ChunkData data, ChunkLayer layer, bool insertAtBeginning = false)
    {
        GameObject container = new GameObject();
        container.transform.parent = GameLayerContainer;
        container.name = "Chunk";
        GameObject backgroundContainer = new GameObject();
        backgroundContainer.transform.parent = BackgroundLayerContainer;
        backgroundContainer.name = "Chunk";
        GameObject foregroundContainer = new GameObject();
        foregroundContainer.transform.parent = ForegroundLayerContainer;
        foregroundContainer.name = "Chunk";

        int index = data.Index;
        
        // Both controllers are told the chunk index before GenerateWith runs.
        CatCashController.Instance.StartChunk(index);
        MountainGoatController.Instance.StartChunk(index);

        ChunkGameObject renderer = container.AddComponent<ChunkGameObject>();
        renderer.GenerateWith(GameController, data,
            backgroundContainer.transform, foregroundContainer.transform);
        
        if (insertAtBeginning)
        {
            // On an empty layer, a prepended chunk sits at the layer origin.
            if (layer.LeftGameChunk == null)
            {
                container.transform.localPosition = Vector3.zero;
                backgroundContainer.transform.localPosition = Vector3.zero;
                foregroundContainer.transform.localPosition = Vector3.zero;
            }
            else
            {
                // Aligns the new chunk's far right point with the old left chunk's far left point.
                // With the old chunk at x 0, its FarLeftPoint.x at -5 and the new FarRightPoint.x
                // at 20, the result is x -25, so the new right edge lands at -5. The Vector2 cast
                // drops z, so all three containers get local z 0.
                container.transform.localPosition = (Vector2)layer.LeftGameChunk.transform.localPosition + layer.LeftGameChunk.Data.FarLeftPoint -
                    renderer.Data.FarRightPoint;
                // Background and foreground use the game chunk's Data points, but offset from
                // their own layer's end container.
                backgroundContainer.transform.localPosition = (Vector2)layer.LeftBackgroundChunk.transform.localPosition + layer.LeftGameChunk.Data.FarLeftBackgroundPoint -
                    renderer.Data.FarRightBackgroundPoint;
                foregroundContainer.transform.localPosition = (Vector2)layer.LeftForegroundChunk.transform.localPosition + layer.LeftGameChunk.Data.FarLeftForegroundPoint -
                    renderer.Data.FarRightForegroundPoint;
            }
            layer.LeftDataIndex--;
            layer.ObjectPool.Insert(0, renderer);
            layer.BackgroundPool.Insert(0, backgroundContainer);
            layer.ForegroundPool.Insert(0, foregroundContainer);
        }
        else
        {
            if (layer.RightGameChunk == null)
            {
                // On an empty layer, an appended chunk is shifted so that its far left point sits
                // at the layer origin.
                container.transform.localPosition = -renderer.Data.FarLeftPoint;
                backgroundContainer.transform.localPosition = -renderer.Data.FarLeftBackgroundPoint;
                foregroundContainer.transform.localPosition = -renderer.Data.FarLeftForegroundPoint;
            }
            else
            {
                // Mirror of the prepend case: an old chunk at x 0 with FarRightPoint.x 30, and a
                // new FarLeftPoint.x of -10, gives x 40.
                container.transform.localPosition = (Vector2)layer.RightGameChunk.transform.localPosition + layer.RightGameChunk.Data.FarRightPoint -
                    renderer.Data.FarLeftPoint;
                backgroundContainer.transform.localPosition = (Vector2)layer.RightBackgroundChunk.transform.localPosition + layer.RightGameChunk.Data.FarRightBackgroundPoint -
                    renderer.Data.FarLeftBackgroundPoint;
                foregroundContainer.transform.localPosition = (Vector2)layer.RightForegroundChunk.transform.localPosition + layer.RightGameChunk.Data.FarRightForegroundPoint -
                    renderer.Data.FarLeftForegroundPoint;
            }
            layer.RightDataIndex++;
            layer.ObjectPool.Add(renderer);
            layer.BackgroundPool.Add(backgroundContainer);
            layer.ForegroundPool.Add(foregroundContainer);
        }

        return renderer;
    }
    /// <summary>
    /// Called through InvokeRepeating. It finds the camera's horizontal edges, removes chunks
    /// outside the lead margin, then fills the right end and then the left end. The layer must
    /// already hold a chunk, as it does after Generate, because CreateChunks reads the end chunks.
    /// </summary>
    void GenerateTerrainLoop()
    {
        Vector3 rightCameraEdge;
        Vector3 leftCameraEdge;
        if (Camera.main != null)
        {
            // A viewport z of minus the camera's z selects the point on the world plane z = 0 for
            // a camera placed at negative z. Only x is used afterwards.
            rightCameraEdge = Camera.main.ViewportToWorldPoint(new Vector3(1, 0.0f,
                -Camera.main.transform.position.z));
            leftCameraEdge = Camera.main.ViewportToWorldPoint(new Vector3(0, 0.0f,
                -Camera.main.transform.position.z));
        }
        else
        {
            // Without a main camera, a view spanning x -1 to 1 is assumed.
            rightCameraEdge = Vector3.right;
            leftCameraEdge = Vector3.left;
        }

        float rightX = rightCameraEdge.x + LeadAmount;
        float leftX = leftCameraEdge.x - LeadAmount;

        List<ChunkGameObject> chunksDestroyed = null;
        List<ChunkGameObject> chunksCreated = null;

        DestroyChunksOutOfRange(ref chunksDestroyed, leftX, rightX);
        CreateChunks(ref chunksCreated, true, rightX, rightCameraEdge.x + CriticalLeadAmount);
        CreateChunks(ref chunksCreated, false, leftX, leftCameraEdge.x - CriticalLeadAmount);

        // Observers are notified while the destroyed chunks still exist; only then is Destroy
        // requested for their game objects. The matching background and foreground containers were
        // already destroyed.
        if (chunksDestroyed != null) {
            NotificationCenter.DefaultCenter.PostNotification(
                ObleViaLevel.ChunksDestroyedNotification, 
                this, new Dictionary<string, object> {
                    { ObleViaLevel.ChunksKey, chunksDestroyed }
                });
            foreach (ChunkGameObject renderer in chunksDestroyed) {
                Destroy(renderer.gameObject);
            }
        }
        if (chunksCreated != null) {
            NotificationCenter.DefaultCenter.PostNotification(
                ObleViaLevel.ChunksRenderedNotification, 
                this, new Dictionary<string, object> {
                    { ObleViaLevel.ChunksKey, chunksCreated }
                });
        }
    }

    /// <summary>
    /// Renders chunks at one end until that end's chunk reaches limit, re-checking criticalLimit at
    /// each step. It stops early when the data pool returns null, in which case the next tick
    /// retries, or when index turns negative, so the left end never asks for an index below 0. The
    /// list stays null when nothing is rendered, so the caller posts nothing.
    /// </summary>
    void CreateChunks(ref List<ChunkGameObject> chunksCreated, bool right, float limit, float criticalLimit)
    {
        // The right end needs more when its far right point, in layer space, is short of the
        // limit. The left end needs more when its far left point is still greater than the limit.
        Func<float, bool> needToCreate = (float aLimit) =>
            GameLayer.RightGameChunk.Data.FarRightPoint.x + GameLayer.RightGameChunk.transform.localPosition.x < aLimit;

        Func<float, bool> leftNeedToCreate = (float aLimit) =>
            GameLayer.LeftGameChunk.Data.FarLeftPoint.x + GameLayer.LeftGameChunk.transform.localPosition.x > aLimit;

        Func<float, bool> predicate = right ? needToCreate : leftNeedToCreate;
        // index starts at the layer counter and steps in the same direction in which RenderChunk
        // moves that counter.
        int index = right ? GameLayer.RightDataIndex : GameLayer.LeftDataIndex;
        int indexIncrement = right ? 1 : -1;

        while (predicate(limit))
        {
            if (index >= 0)
            {
                ChunkData data = GameLayer.DataPool.GetChunkDataAtIndex(index, 
                    predicate(criticalLimit));
                if (data == null)
                    break;
                
                ChunkGameObject createdChunk = RenderChunk(data, 
                    this.GameLayer, !right);

                if (chunksCreated == null)
                    chunksCreated = new List<ChunkGameObject>();
                chunksCreated.Add(createdChunk);
            }
            else
                break;

            index += indexIncrement;
        }
    }

    /// <summary>
    /// Registers this level's animators with the controller, moves every current child under
    /// GameContent, then regenerates and starts the loop.
    /// </summary>
    public void SetGameController(GameSceneController controller)
    {
        GameController = controller;
        GameController.GameStateAnimators.AddRange(GameStateAnimators);

        // Children are copied into an array first, because reparenting removes them from this
        // transform and would shift the GetChild indices.
        Transform[] children = new Transform[transform.childCount];
        for (int i = 0; i < children.Length; i++)
            children[i] = transform.GetChild(i);
        foreach (Transform child in children)
        {
            child.parent = GameController.GameContent;
        }

        Generate();
        StartLoop();
    }

    /// <summary>
    /// Removes chunks that lie wholly beyond leftX or rightX. The last chunk can't be removed for
    /// lying to the left, the first can't be removed for lying to the right, and the loop stops at
    /// one chunk, so the layer never empties. For example, pool [a, b, c] with a and b left of
    /// leftX loses a, then b, leaving c, and LeftDataIndex rises by two.
    /// </summary>
    void DestroyChunksOutOfRange(ref List<ChunkGameObject> chunksDestroyed, float leftX, float rightX)
    {
        for (int i = 0; i < GameLayer.ObjectPool.Count && GameLayer.ObjectPool.Count > 1; i++)
        {
            ChunkGameObject renderer = GameLayer.ObjectPool[i];
            float posX = renderer.transform.localPosition.x;
            bool isToTheLeft = (renderer.Data.FarRightPoint.x + posX < leftX 
                && i + 1 < GameLayer.ObjectPool.Count);
            bool isToTheRight = (renderer.Data.FarLeftPoint.x + posX > rightX 
                && i != 0);

            if (isToTheLeft || isToTheRight)
            {
                GameLayer.ObjectPool.Remove(renderer);
                // Background and foreground are taken at the same index i, which relies on the
                // three pools staying parallel.
                GameObject container = GameLayer.BackgroundPool[i];
                GameLayer.BackgroundPool.Remove(container);
                Destroy(container);
                container = GameLayer.ForegroundPool[i];
                GameLayer.ForegroundPool.Remove(container);
                Destroy(container);

                // Stepping back makes the element that shifted into slot i get checked next.
                i--;
                if (isToTheLeft) {
                    // The counters move opposite to the way RenderChunk moved them when the chunk
                    // was added.
                    GameLayer.LeftDataIndex++;
                } else if (isToTheRight) {
                    GameLayer.RightDataIndex--;
                }
                
                if (chunksDestroyed == null)
                    chunksDestroyed = new List<ChunkGameObject>();
                chunksDestroyed.Add(renderer);
            }
        }
    }

    /// <summary>
    /// Reset creates a new pool each time, so this sets the value only on the pool that is current
    /// at the call.
    /// </summary>
    public void SetPoolCacheBuffer(int newSize)
    {
        GameLayer.DataPool.PoolCacheBuffer = newSize;
    }
}
