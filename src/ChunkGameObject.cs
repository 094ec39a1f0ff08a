/*
 * Builds and owns the scene objects for one terrain chunk. GenerateWith takes a ChunkData,
 * optionally unpacks a prefab's children, creates render meshes and colliders for the main land
 * and each blob, schedules CreateSnow to build physical snow columns over several frames, and
 * spawns game, background and foreground decorations. Snow columns report movement through
 * SnowMoved, and LateUpdate applies the reported moves to the snow meshes once per frame. When the
 * last snow coroutine finishes, the chunk posts ChunkRenderedNotification; OnDestroy frees the
 * meshes it created and posts ChunkDestroyedNotification.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Rebar.Util;

public class ChunkGameObject : MonoBehaviour {

    private const string GeneratedMeshName = "Mesh";
    private const string GeneratedGroupName = "Generated";

    public const string ChunkRenderedNotification = "ChunkGameObjectChunkRenderedNotification";
    public const string ChunkKey = "ChunkGameObjectChunkRenderedKey";

    public const string ChunkDestroyedNotification = "ChunkGameObjectChunkDestroyedNotification";

    /// <summary>
    /// Keys written into EvaluatorVariables.Instance by GenerateWith: the index of the chunk
    /// generated most recently and the highest index generated so far.
    /// </summary>
    public const string CurrentChunkVariable = "CurrentChunkGameObject";
    public const string FarthestChunkVariable = "FarthestChunkGameObject";

    [SerializeField]
    public ChunkData Data;

    public GameObject generatedGroup;

    public float EndingSnowDepth;

    /// <summary>
    /// Columns that moved since the last LateUpdate, grouped by the SnowInfo they belong to;
    /// LateUpdate empties it after applying them.
    /// </summary>
    public Dictionary<SnowInfo, List<SnowColumn>> movedSnow = new Dictionary<SnowInfo, List<SnowColumn>>();
    /// <summary>
    /// Render mesh for each SnowInfo drawn by DrawMesh, looked up by LateUpdate to move snow
    /// vertices.
    /// </summary>
    public Dictionary<SnowInfo, Mesh> snowMeshes = new Dictionary<SnowInfo, Mesh>();

    public List<GameObject> InstantiatedDecorations { get; private set; }

    /// <summary>
    /// Count of CreateSnow runs scheduled but not yet finished; the run that brings it to zero
    /// posts ChunkRenderedNotification.
    /// </summary>
    private int RunningSnowCoroutineCount; // used to track when snow finishes building.

    /// <summary>
    /// Every Mesh made by CreateMesh, kept so OnDestroy can destroy them, because meshes created
    /// with new Mesh are not freed along with their GameObject.
    /// </summary>
    private List<Mesh> createdMeshes = new List<Mesh>();

	public void GenerateWith(GameSceneController controller, ChunkData data, Transform bgParent, Transform fgParent) {
        // name the chunk so we can see the order later.
        name += data.Index.ToString(); 
        // Records this chunk as current, and raises the farthest index only when this one exceeds
        // it, so building chunk 3 after chunk 7 leaves the farthest at 7.
        EvaluatorVariables.Instance[CurrentChunkVariable] = data.Index;
        if (data.Index > EvaluatorVariables.Instance[FarthestChunkVariable]) {
            EvaluatorVariables.Instance[FarthestChunkVariable] = data.Index;
        }

        // Initialize the object
        if (data.isPrefab) {
            // Moves each child of a fresh prefab instance under this chunk, then destroys the
            // emptied instance; child 0 is taken on every pass because both destroying and
            // reparenting remove it from the instance, which is what lets the loop end.
            GameObject toSpawn = (GameObject)GameObject.Instantiate(data.Prefab.gameObject);
            while (toSpawn.transform.childCount > 0) {
                Transform child = toSpawn.transform.GetChild(0);
                if (child.gameObject.name.Equals(GeneratedGroupName)) {//get rid of an old generated group
                    GameObject.DestroyImmediate(child.gameObject);
                } else {
                    // Setting parent keeps the world position, so the local position is saved and
                    // restored to keep the child's offset within the chunk.
                    var position = child.localPosition;
                    child.parent = this.transform;
                    child.localPosition = position;
                }
            }
            GameObject.DestroyImmediate(toSpawn);
        }
        // Data is set before any snow is built, since CreateSnow reads Data.Index.
        Data = data;
        // The Generated group must exist before DrawMesh, because CreateAnchor parents every snow
        // anchor under it.
        generatedGroup = new GameObject();
        generatedGroup.transform.parent = transform;
        generatedGroup.name = GeneratedGroupName;
        generatedGroup.transform.localPosition = Vector3.zero;

        var tip = data.MainLand.Snow == null ? null : data.MainLand.Snow.Heights;
        // Snow depth at the last main-land point, or 0 when there is no snow or no heights;
        // heights {0.5, 1.2} give 1.2.
        EndingSnowDepth = tip == null || tip.Length <= 0 ? 0 : tip[tip.Length - 1];

        // create meshes
        InstantiatedDecorations = new List<GameObject>();

        // The decoration list is created before this, because every CreateDecorations call below,
        // scenery included, appends each spawned object to it.
        DrawMesh(data.MainLand, generatedGroup.transform);
        foreach (var blob in data.Blobs) 
            DrawMesh(blob, generatedGroup.transform);

        // handle decorations
        CreateDecorations(controller, Data.GameLayerDecorations, generatedGroup.transform);

        // handle visual background decorations
        AddScenery(controller, bgParent, Data.BackgroundLayerDecorations, Data.BackgroundPoints);

        // handle visual foreground decorations
        AddScenery(controller, fgParent, Data.ForegroundLayerDecorations, Data.ForegroundPoints);
    }

    /// <summary>
    ///  Creates mesh information and adds it to the corresponding chunk so it can influence how the snowmobile drives over the landscape and what the terrain looks like.
    /// </summary>
    private void DrawMesh(LandInfo landInfo, Transform parent) {
        CreateMesh(landInfo.Ground.MeshInfo, parent);
        // The ground mesh is always drawn; a collider is added only when the ground has physics.
        if (landInfo.Ground.HasPhysics) {
            CreateGround(landInfo.Ground, parent);
        }

        if (landInfo.Snow != null) {
            // Stored by SnowInfo so LateUpdate can find the mesh whose vertices follow the
            // columns.
            snowMeshes[landInfo.Snow] = CreateMesh(landInfo.Snow.MeshInfo, parent);
            if (landInfo.Snow.HasPhysics) {
                // The counter rises before the coroutine is handed to ThreadingUtil, so it counts
                // each scheduled CreateSnow run that has not yet finished.
                RunningSnowCoroutineCount++;
                ThreadingUtil.Instance.RunLater(CreateSnow(landInfo.Snow, landInfo.Snow.PhysicsMaterial, parent), 0.0f);
            }
        }
    }

    /// <summary>
    /// Puts a decoration list in its own group named Generated under the given layer parent rather
    /// than under this chunk.
    /// </summary>
    private void AddScenery(GameSceneController controller, Transform parent, List<SimpleTransform> decorations, Vector2[] points) {
        //handle polygons background
        GameObject group = new GameObject();
        group.transform.parent = parent;
        group.name = GeneratedGroupName;
        group.transform.localPosition = Vector3.zero;

        CreateDecorations(controller, decorations, group.transform);
            
    }

    private void OnDestroy() {
        foreach (Mesh createdMesh in createdMeshes) {
            Destroy(createdMesh);
        }
        createdMeshes.Clear();
        NotificationCenter.DefaultCenter.PostNotification(ChunkDestroyedNotification, this);
    }

    /// <summary>
    /// Builds a Mesh from the MeshInfo, records it for OnDestroy, and shows it on a new child named
    /// Mesh with shadows and probes off; the Mesh is returned so snow meshes can be edited later.
    /// </summary>
    private Mesh CreateMesh(MeshInfo meshInfo, Transform parent) {
        Mesh mesh = new Mesh();
        createdMeshes.Add(mesh);
        mesh.vertices = meshInfo.Verts ;
        mesh.uv = meshInfo.UVs;
        // Triangles are set after vertices because Unity checks triangle indices against the
        // vertex count already assigned.
        mesh.triangles = meshInfo.Tris;

        GameObject meshObject = new GameObject();
        meshObject.transform.parent = parent;
        meshObject.name = GeneratedMeshName;
        meshObject.transform.localPosition = Vector3.zero;

        MeshFilter meshFilter = meshObject.AddComponent<MeshFilter>();
        meshFilter.sharedMesh = mesh;

        MeshRenderer meshRenderer = meshObject.AddComponent<MeshRenderer>();
        meshRenderer.sharedMaterial = meshInfo.Material;
        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        meshRenderer.receiveShadows = false;
        meshRenderer.useLightProbes = false;
        meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
        return mesh;
    }

    /// <summary>
    /// Coroutine that builds one physical column per snow point, up to the shorter of Points and
    /// Heights; each column is a circle body on a slider joint along the point's normal, so
    /// pressing on it slides it and LateUpdate moves the matching mesh vertex.
    /// </summary>
    IEnumerator CreateSnow(SnowInfo snowInfo, PhysicsMaterial2D physicsMaterial, Transform parent) {
        Vector2[] points = snowInfo.Points;
        Vector2[] normals = snowInfo.Normals;
        float[] physicsRadii = snowInfo.Sizes;
        float[] snowDepths = snowInfo.Heights;

        int snowDepthsLength = snowDepths.Length;
        int RadiiLength = physicsRadii.Length;
        int pointsLength = points.Length;
        for (int i = 0; i < pointsLength && i < snowDepthsLength; ++i) {
            // get the attributes from their respective lists
			float snowDepth = snowDepths[i];
			Vector2 point = points[i];
			Vector2 normal = normals[i];
            // A point without a size entry gets radius 2.
            float physicsRadius = i >= RadiiLength ? 2.0f : physicsRadii[i];

            GameObject column = new GameObject();

            column.transform.parent = parent;
            column.name = "circleCollider";

            SnowColumn snowColumn = column.AddComponent<SnowColumn>();
            snowColumn.Chunk = this;
            snowColumn.SnowInfo = snowInfo;
            snowColumn.Index = i;

            // Offsets the circle inward along the normal by radius minus depth, so its top sits
            // depth above the point: radius 2 and depth 0.5 put the centre 1.5 below the point and
            // the top 0.5 above it.
            Vector2 extraHeight = -normal * (physicsRadius - snowDepth);

            column.transform.localPosition = (Vector2)(point + extraHeight);
            column.layer = 9; // snow layer
            Rigidbody2D rigidbody = column.AddComponent<Rigidbody2D>();
            rigidbody.Sleep(); // rigidbodies sometimes start awake even if nothing is happening
            rigidbody.drag = 10.0f;
            rigidbody.gravityScale = 0.0f;
            // Mass scales with size, so radius 2 gives mass 1.
            rigidbody.mass = physicsRadius / 2.0f;
            
            CircleCollider2D circle = column.AddComponent<CircleCollider2D>();
            circle.sharedMaterial = physicsMaterial;

            circle.radius = physicsRadius;
            float angle = Vector2.Angle(Vector2.right, normal);
            SliderJoint2D slider = column.AddComponent<SliderJoint2D>();
            snowColumn.Slider = slider;
            slider.autoConfigureAngle = false;
            slider.autoConfigureConnectedAnchor = false; // Don't need to set connected anchor
            // Each column gets its own kinematic anchor at the Generated group's origin, and the
            // connected anchor is the column's start position in that space.
            slider.connectedBody = CreateAnchor();
            slider.connectedAnchor = (Vector2)point + extraHeight;
            slider.angle = angle;

            JointMotor2D motor = slider.motor;
            motor.maxMotorTorque = 20f;
            slider.motor = motor;
            slider.useMotor = true;

            JointTranslationLimits2D limits = slider.limits;
            // Travel is capped at the snow depth, which LateUpdate subtracts from the height, so a
            // column at the limit puts its vertex back on the ground point.
            limits.max = snowDepth;
            slider.limits = limits;
            slider.useLimits = true;
            // Pauses after indices 5, 11, 17 and so on, which gives six columns per frame.
            if (i % 6 == 5 && Data.Index > 0) { // frame rate management, but not for the first set of chunks, so we don't have snow immediately replacing the ground.
                yield return null;
            }
			// Stops once the parent has been destroyed while the coroutine waited.
			if(!parent) {
				yield break;
			}
        }
        RunningSnowCoroutineCount--;
        if (RunningSnowCoroutineCount == 0) { // all snow is complete generating.
            yield return new WaitForEndOfFrame();
			if(!parent) {
				yield break;
			}
            NotificationCenter.DefaultCenter.PostNotification(ChunkRenderedNotification, this);
        }
    }

    /// <summary>
    /// Adds the ground collider on layer 10: a closed polygon when MeshInfo supplies
    /// PhysicsPolygon, otherwise an edge along the ground points.
    /// </summary>
    private void CreateGround(GroundInfo ground, Transform parent) {
        GameObject collider = new GameObject();
        collider.layer = 10; // ground layer
        collider.transform.parent = parent;
        collider.name = "Ground Collider";
        collider.transform.localPosition = Vector3.zero;
        if (ground.MeshInfo.PhysicsPolygon != null) {
            PolygonCollider2D polyCollider = collider.AddComponent<PolygonCollider2D>();
            polyCollider.sharedMaterial = ground.PhysicsMaterial;
            polyCollider.points = ground.MeshInfo.PhysicsPolygon;
        } else {
            EdgeCollider2D edgeCollider = collider.AddComponent<EdgeCollider2D>();
            edgeCollider.sharedMaterial = ground.PhysicsMaterial;
            edgeCollider.points = ground.Points;
        }
    }

    private void CreateDecorations(GameSceneController controller, List<SimpleTransform> decorationData, Transform parent) {
        foreach (SimpleTransform transform in decorationData) {
            GameObject slot = (GameObject)GameObject.Instantiate(transform.Target);
            Transform slotTransform = slot.transform;
            slotTransform.localPosition = transform.Position;
            // Rotate adds these Euler angles to the prefab's own rotation.
            slotTransform.Rotate(transform.Rotation);
            slotTransform.localScale = transform.Scale;
            // The parent is set last, and reparenting keeps the world pose, so the position,
            // rotation and scale above act as world values rather than values relative to the
            // parent.
            slotTransform.parent = parent;
            var decoration = slot.GetComponent<Decoration>();
            // Decoration components get the controller and this chunk; other objects are only
            // recorded.
            if(decoration) {
                decoration.Controller = controller;
                decoration.GeneratedWithChunk(this);
            }
            InstantiatedDecorations.Add(slot);
        }
    }

    #region Moving Snow

    /// <summary>
    /// Queues a moved column under its SnowInfo; repeat calls for the same column before LateUpdate
    /// are ignored.
    /// </summary>
    public void SnowMoved(SnowColumn snow) {
        SnowInfo info = snow.SnowInfo;
        List<SnowColumn> snowMoving;
        movedSnow.TryGetValue(info, out snowMoving);
        if (snowMoving == null) {
            movedSnow[info] = snowMoving = new List<SnowColumn>();
        }
        if (!snowMoving.Contains(snow)) {
            snowMoving.Add(snow);
        }
    }

    private void LateUpdate() {
        // Try to update the snow mesh in one batch per frame even if multiple snow columns on the same chunk have moved.
		if(movedSnow.Count == 0) {
			return;
		}
        foreach (SnowInfo snowInfo in movedSnow.Keys) {
            // A SnowInfo with no mesh is reported through Debug.LogException with chunk and player
            // details instead of throwing, and is skipped.
            if (!snowMeshes.ContainsKey(snowInfo)) {
                string msg = "snowMeshes doesn't contain snowInfo. snowMeshes = {" + snowMeshes.Count + " key/value pairs}; snowInfo = " + snowInfo + "; chunk: [Data.Index=" + Data.Index + ", Data.FarLeft=" + Data.FarLeftPoint + ", Data.FarRight=" + Data.FarRightPoint + "] (go = " + this + ")";
                GameSceneController controller = UnityEngine.Object.FindObjectOfType<GameSceneController>();
                if (controller == null) {
                    msg += "; controller=null";
                } else {
                    msg += "; level=" + controller.SaveGame.PreferencesData.CurrentLevel;
                    msg += "; snowmobile location = " + controller.SnowmobileController.ChassisPhysics.position;
                    msg += "; snowmobile velocity = " + controller.SnowmobileController.ChassisPhysics.velocity;
                    msg += "; sled=" + controller.SaveGame.PreferencesData.CurrentSled;
                    msg += "; gear=" + controller.SaveGame.Prefs.CurrentGear;
                }
                Debug.LogException(new System.Exception(msg));
            } else {
                Mesh mesh = snowMeshes[snowInfo];
                // mesh.vertices returns a copy, so edits go into this array and are written back
                // once after the loop.
                Vector3[] verts = mesh.vertices;
	 
                // move the assigned vertex in movedSnow, and queue up a mesh change
                foreach (SnowColumn snow in movedSnow[snowInfo]) {
                    int index = snow.Index;
                    Vector2 normal = snowInfo.Normals[index];
                    // When Heights is shorter than Points, the index is clamped to the last
                    // height.
                    int snowDepthsIndex = snowInfo.Heights.Length - 1;
                    Vector3 pos = (Vector3)snowInfo.Points[index] + (Vector3)normal * (snowInfo.Heights[Mathf.Min(snowDepthsIndex, index)] - snow.Slider.jointTranslation) + new Vector3(0, 0, snowInfo.ZOffset);
                    // Only the second vertex of each point's pair moves; with height 1 and joint
                    // translation 0.3 it sits 0.7 along the normal from the point, shifted by
                    // ZOffset in z.
                    verts[index * 2 + 1] = pos;
                }
                mesh.vertices = verts;
            }
        }
        movedSnow.Clear();
    }
    #endregion Moving Snow

    /// <summary>
    /// Kinematic body on the snow layer, so each slider joint has a partner that physics does not
    /// move.
    /// </summary>
    private Rigidbody2D CreateAnchor() {
        GameObject anchor = new GameObject();
        anchor.transform.parent = generatedGroup.transform;
        anchor.name = "Anchor";
        anchor.transform.localPosition = Vector3.zero;
        anchor.layer = 9; // snow layer
        Rigidbody2D result = anchor.AddComponent<Rigidbody2D>();
        result.isKinematic = true;
        return result;
    }
}
