/*
 * Builds one terrain chunk's land, snow, materials and decorations from a chosen land node, and
 * places it after the chunks already generated. GenerateWith takes one of two paths. For a prefab
 * land node it copies that prefab's land and assigns materials from the level. For a point-based
 * node it turns point lists into ground and snow meshes through MakeLand and CreateCoordinates.
 * Both paths end by adding decorations for the main land. MakePoints also widens HighestPoint and
 * LowestPoint as a side effect, which MakeNormals undoes.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;

[Serializable]
public class ChunkData
{
	/// <summary>
	/// Radius MakeLand gives to snow points that have no size entry.
	/// </summary>
	public const int DefaultSnowRadius = 2;
	public List<LandInfo> Blobs = new List<LandInfo>();
	public List<SimpleTransform> GameLayerDecorations = new List<SimpleTransform>();
	public List<SimpleTransform> BackgroundLayerDecorations = new List<SimpleTransform>();
	public List<SimpleTransform> ForegroundLayerDecorations = new List<SimpleTransform>();
	public int Index;
	public LandInfo MainLand;
	public GameObject ImpactParticle;
	/// <summary>
	/// FarLeftPoint and FarRightPoint are the first and last main ground points. The Background and
	/// Foreground pairs are the same ends scaled by the level's factors.
	/// </summary>
	public Vector2 HighestPoint, LowestPoint, FarRightPoint, FarLeftPoint, FarRightBackgroundPoint, FarLeftBackgroundPoint, FarRightForegroundPoint, FarLeftForegroundPoint;
	public Vector2[] BackgroundPoints, ForegroundPoints;
	public bool isPrefab;
	public ChunkGameObject Prefab;

	public ChunkData ()
	{

	}
	
	/// <summary>
	/// GenerateWith writes this chunk's index under this key before the land node is chosen.
	/// </summary>
	public static readonly string FarthestChunkDataVariable = "FarthestChunkData";
	
	/// <summary>
	/// previousNodes must hold the chunks generated so far, in order. Its count becomes this
	/// chunk's index, so with three earlier chunks Index is 3.
	/// </summary>
	public void GenerateWith(ObleViaNodePrefab prefab, List<ChunkData> previousNodes) {
		int index = Index = previousNodes.Count;
		
		EvaluatorVariables.Instance[FarthestChunkDataVariable] = index;
		
		LevelGeneratorNodeData level = prefab.Level;
		// The cast requires Choose to return a LandNodeData for the level's land data.
		LandNodeData landNode = (LandNodeData)prefab.Choose(level.LandData, index);
		if(landNode.isPrefab){
			ChunkData chunkData = landNode.ChunkPrefab.Data;
		
			// The main land and each blob are rebuilt as new LandInfo objects from the prefab's
			// data before their materials are overwritten below.
			MainLand = new LandInfo(chunkData.MainLand);

			Blobs = new List<LandInfo>(chunkData.Blobs.Count);
			foreach(LandInfo other in chunkData.Blobs) {
				Blobs.Add(new LandInfo(other));
			}

			HighestPoint = chunkData.HighestPoint;
			LowestPoint = chunkData.LowestPoint;
			
			Vector2[] points = MainLand.Ground.Points;
			FarRightPoint = points[points.Length - 1];
			FarLeftPoint = points[0];
			FarRightBackgroundPoint = FarRightPoint * level.BackgroundScaleFactor;
			FarLeftBackgroundPoint = FarLeftPoint * level.BackgroundScaleFactor;
			FarRightForegroundPoint = FarRightPoint * level.ForegroundScaleFactor;
			FarLeftForegroundPoint = FarLeftPoint * level.ForegroundScaleFactor;
			
			// Puts this chunk's first point at the summed span of the earlier chunks. Two earlier
			// spans of (10,2) give (20,4), so with FarLeftPoint (1,0) localPosition is (19,4).
			// CreateCoordinates reads it for the follow texture fit.
			localPosition = FindLocalPosition(previousNodes) - FarLeftPoint;
			
			Index = index;
			
			// With override snow nodes, a chosen one rebuilds MainLand.Snow, and a null choice
			// leaves the copied snow as it was. Without override nodes, existing snow on the main
			// land and blobs only gets the level's snow material.
			NodeData[] extraSnowNodeData = landNode.OverrideSnowData;
			if(extraSnowNodeData.Length > 0){
				SnowNodeData snowData = (SnowNodeData)prefab.Choose(extraSnowNodeData, index);
				if(snowData != null){
					SnowInfo snow = new SnowInfo();
					snow.Normals = MakeNormals(snowData.NormalsX, snowData.NormalsY);
					// Heights are copied into a new array, while Sizes and Points keep referring
					// to their source arrays.
					snow.Heights = FastCopyFloatArray(snowData.Heights);
					snow.Sizes = snowData.Sizes;
					
					snow.Points = points;
					

					// aboveGround is true, so snow heights extend along the normals rather than
					// against them.
					snow.MeshInfo = CreateCoordinates(
						snow.Points,
						new TextureInfo(snowData.TextureScaleX, snowData.TextureScaleY, snowData.TextureFit, snowData.OverrideMaterial.NullIfNone() ?? level.SnowMaterial),
						snow.Normals,
						snow.Heights,
						0,
						true);
			
					MainLand.Snow = snow;
				}
			} else {
				if(MainLand.Snow != null) {
					MainLand.Snow.MeshInfo.Material = level.SnowMaterial;
				}
				foreach(LandInfo blob in Blobs) {
					if(blob.Snow == null) {
						continue;
					}
					blob.Snow.MeshInfo.Material = level.SnowMaterial;
					blob.Snow.PhysicsMaterial = level.SnowPhysicsMaterial;
			}
			}
			
			// The node's material wins when set, otherwise the level's ground material is used.
			// Only blobs get the level's ground physics material here.
			MainLand.Ground.MeshInfo.Material = landNode.OverrideMaterial.NullIfNone() ?? level.GroundMaterial;
			foreach(LandInfo blob in Blobs) {
				blob.Ground.MeshInfo.Material = landNode.OverrideMaterial.NullIfNone() ?? level.GroundMaterial;
				blob.Ground.PhysicsMaterial = level.GroundPhysicsMaterial;
			}
			
			ImpactParticle = level.ImpactParticle;
			
			// ChunkDataPool reads isPrefab and Prefab to discard a prefab chunk with no prefab and
			// try again.
			isPrefab = true;
			Prefab = landNode.ChunkPrefab;
		}else{
			// MakePoints has already moved HighestPoint and LowestPoint from their zero defaults.
			// This loop resets them to the true extremes, with the first point seeding both. For
			// point heights 3, 5 and 1, Highest ends at height 5 and Lowest at height 1, not 0.
			Vector2[] groundPoints = MakePoints(landNode.PointsX, landNode.PointsY);

			bool first = true;
			foreach(Vector2 point in groundPoints) {
				if(point.y > HighestPoint.y || first) {
					HighestPoint = point;
				}
				if(point.y < LowestPoint.y || first) {
					LowestPoint = point;
				}
				if(first) {
					first = false;
				}
			}
			
			FarRightPoint = groundPoints[groundPoints.Length - 1];
			FarLeftPoint = groundPoints[0];
			localPosition = FindLocalPosition(previousNodes) - FarLeftPoint;

			// Every ground normal points straight up with height level.GroundHeight, so
			// CreateCoordinates extends the ground downward by that height.
			Vector2[] groundNormals = MakePoints(0, 1, groundPoints.Length);
			float[] groundHeights = FillFloats(level.GroundHeight, groundPoints.Length);
		
			TextureInfo groundTextureInfo = new TextureInfo(landNode.TextureScaleX, landNode.TextureScaleY, landNode.TextureFit, landNode.OverrideMaterial.NullIfNone() ?? level.GroundMaterial);
		
			// A null choice leaves the snow arrays null, and MakeLand then builds no snow for the
			// main land.
			SnowNodeData mainSnowData = (SnowNodeData)prefab.Choose(landNode.SnowData, index);

			Vector2[] snowNormals = null;
			float[] snowHeights = null;
			TextureInfo snowTextureInfo = null;
			float[] snowSizes = null;
		
			if(mainSnowData != null) {
				snowNormals = MakeNormals(mainSnowData.NormalsX, mainSnowData.NormalsY);
				snowHeights = mainSnowData.Heights;
				snowTextureInfo = new TextureInfo(mainSnowData.TextureScaleX, mainSnowData.TextureScaleY, mainSnowData.TextureFit, mainSnowData.OverrideMaterial.NullIfNone() ?? level.SnowMaterial);
				snowSizes = mainSnowData.Sizes;
			}
		
			// The main land always has physics and a Z offset of 0.
			MainLand = MakeLand(groundPoints, groundNormals, groundHeights, true, groundTextureInfo, snowNormals, snowHeights, snowTextureInfo, snowSizes, 0, level, prefab);
		
			foreach(NodeData extraBlobData in landNode.BlobData) {
				if(extraBlobData == null) {
					continue;
				}
				BlobNodeData blobData = (BlobNodeData)extraBlobData;
			
				// Blob points also go through MakePoints, so blob points can widen HighestPoint
				// and LowestPoint.
				groundPoints = MakePoints(blobData.PointsX, blobData.PointsY);
				groundNormals = MakeNormals(blobData.NormalsX, blobData.NormalsY);
				groundHeights = blobData.Heights;
				groundTextureInfo = new TextureInfo(blobData.TextureScaleX, blobData.TextureScaleY, blobData.TextureFit, blobData.BlobMaterial.NullIfNone() ?? level.GroundMaterial);
			
				mainSnowData = (SnowNodeData)prefab.Choose(blobData.SnowData, index);
			
				if(mainSnowData != null) {
					snowNormals = MakeNormals(mainSnowData.NormalsX, mainSnowData.NormalsY);
					snowHeights = mainSnowData.Heights;
					snowTextureInfo = new TextureInfo(mainSnowData.TextureScaleX, mainSnowData.TextureScaleY, mainSnowData.TextureFit, mainSnowData.OverrideMaterial.NullIfNone() ?? level.SnowMaterial);

					snowSizes = mainSnowData.Sizes;
				} else {
					// These empty arrays make MakeLand skip snow, because it needs a non-empty
					// heights array.
					snowNormals = new Vector2[0];
					snowHeights = new float[0];
					snowTextureInfo = new TextureInfo(1, 1, TextureFit.StretchY, null);
					snowSizes = new float[0];
				}
			
				LandInfo blob = MakeLand(groundPoints, groundNormals, groundHeights, blobData.Physics, groundTextureInfo, snowNormals, snowHeights, snowTextureInfo, snowSizes, blobData.ZOffset, level, prefab);
				
				// Blobs only get game-layer decorations. Background and foreground decorations
				// follow the main land alone.
				AddDecorations(blob, level, blobData.GameLayerDecorationData);
			
				Blobs.Add(blob);
			}
		
		}
		ImpactParticle = level.ImpactParticle;
		
		AddDecorations(MainLand, level, landNode.GameLayerDecorationData, landNode.BackgroundLayerDecorationData, landNode.ForegroundLayerDecorationData);
	}

	private Vector2 localPosition;
	
	/// <summary>
	/// Adds up the FarRightPoint minus FarLeftPoint span of every earlier chunk. Spans (0,0) to
	/// (10,2) and (5,1) to (12,1) give (10,2) plus (7,0), which is (17,2).
	/// </summary>
	private Vector2 FindLocalPosition(List<ChunkData> chunkHistory) {
		Vector2 pos = new Vector2();
		
		foreach(ChunkData data in chunkHistory) {
			pos += data.FarRightPoint - data.FarLeftPoint;
		}
		
		return pos;
	}
	
	/// <summary>
	/// Always builds a ground mesh, which extends against the normals. Snow is built only when
	/// snowHeights is non-empty, and it shares the ground's Points array and Z offset.
	/// </summary>
	private LandInfo MakeLand(Vector2[] groundPoints, Vector2[] groundNormals, float[] groundHeights, bool groundHasPhysics, TextureInfo groundTextureInfo, Vector2[] snowNormals, float[] snowHeights, TextureInfo snowTextureInfo, float[] snowSizes, float ZOffset, LevelGeneratorNodeData level, ObleViaNodePrefab prefab) {
		LandInfo info = new LandInfo();
		
		GroundInfo ground = new GroundInfo();
		info.Ground = ground;
		
		ground.Points = groundPoints;
		ground.Normals = groundNormals;
		ground.Heights = groundHeights;
		ground.HasPhysics = groundHasPhysics;
		ground.PhysicsMaterial = level.GroundPhysicsMaterial;
		ground.MeshInfo = CreateCoordinates(ground.Points, groundTextureInfo, ground.Normals, ground.Heights, ZOffset);

		SnowInfo snow = null;
		
		if(snowHeights != null && snowHeights.Length > 0) {
			snow = new SnowInfo();
			snow.Points = ground.Points;
			snow.Normals = snowNormals;
			snow.Heights = FastCopyFloatArray(snowHeights);
			snow.PhysicsMaterial = level.SnowPhysicsMaterial;
			snow.ZOffset = ZOffset;
			snow.MeshInfo = CreateCoordinates(snow.Points, snowTextureInfo, snow.Normals, snow.Heights, ZOffset, true);
			
			// Missing or short size arrays are padded with DefaultSnowRadius up to the point
			// count, so 3 sizes for 5 points become the 3 sizes followed by 2 and 2. Longer arrays
			// are kept unchanged.
			float[] sizes = snowSizes;
			int pointCount = snow.Points.Length;
			if(sizes == null) {
				sizes = new float[pointCount];
				for(int i = 0; i < pointCount; i++){
					sizes[i] = DefaultSnowRadius;
				}
			} else if(sizes.Length < pointCount) {
				int sizeCount = sizes.Length;
				Array.Resize(ref sizes, pointCount);
				for(int i = sizeCount; i < pointCount; i++) {
					sizes[i] = DefaultSnowRadius;
				}
			}
			
			snow.Sizes = sizes;
		}
		info.Snow = snow;
		
		return info;
	}
	
	/// <summary>
	/// Game-layer decorations are always added. Background or foreground data, when non-null,
	/// overwrites BackgroundPoints or ForegroundPoints and the matching far points using this
	/// land's scaled ground points. The normals and heights used for those layers are not scaled.
	/// </summary>
	private void AddDecorations(LandInfo landInfo, LevelGeneratorNodeData level, NodeData[] GameLayerDecorationsData = null, NodeData[] BackgroundLayerDecorationsData = null, NodeData[] ForegroundLayerDecorationsData = null) {
		Vector2[] points = landInfo.Ground.Points;
		Vector2[] normals = landInfo.Ground.Normals;
		float[] heights = landInfo.Ground.Heights;
		Vector2[] snowNormals = landInfo.Snow == null ? null : landInfo.Snow.Normals;
		float[] snowHeights = landInfo.Snow == null ? null : landInfo.Snow.Heights;

		GameLayerDecorations.AddRange(MakeDecorations(points, normals, heights, snowNormals, snowHeights, GameLayerDecorationsData));

		if(BackgroundLayerDecorationsData != null) {
			BackgroundPoints = new Vector2[points.Length];
			for(int i = 0; i < points.Length; i++) {
				BackgroundPoints[i] = points[i] * level.BackgroundScaleFactor;
			}
			FarRightBackgroundPoint = BackgroundPoints[BackgroundPoints.Length - 1];
			FarLeftBackgroundPoint = BackgroundPoints[0];
			
			BackgroundLayerDecorations.AddRange(MakeDecorations(BackgroundPoints, normals, heights, snowNormals, snowHeights, BackgroundLayerDecorationsData));
		}

		if(ForegroundLayerDecorationsData != null) {
			ForegroundPoints = new Vector2[points.Length];
			for(int i = 0; i < points.Length; i++) {
				ForegroundPoints[i] = points[i] * level.ForegroundScaleFactor;
			}
			FarRightForegroundPoint = ForegroundPoints[ForegroundPoints.Length - 1];
			FarLeftForegroundPoint = ForegroundPoints[0];
			
			ForegroundLayerDecorations.AddRange(MakeDecorations(ForegroundPoints, normals, heights, snowNormals, snowHeights, ForegroundLayerDecorationsData));
		}
	}
	
	/// <summary>
	/// Copies length times 4 bytes into a new array and needs a non-null source.
	/// </summary>
	private float[] FastCopyFloatArray(float[] from) {
		int length = from.Length;
		float[] result = new float[length];
		Buffer.BlockCopy(from, 0, result, 0, length * sizeof(float));
		return result;
	}
	
	private List<SimpleTransform> MakeDecorations(Vector2[] points, Vector2[] groundNormals, float[] groundHeights, Vector2[] snowNormals, float[] snowHeights, NodeData[] decorations) {
		List<SimpleTransform> gameObjects = new List<SimpleTransform>();
		
		if(decorations == null || decorations.Length == 0) {
			return gameObjects;
		}
		
		// Each decoration node gets StartNewSegment once, at the first point it walks over, before
		// its first SpawnGameObjects call.
		List<NodeData> uninitializedDecorators = new List<NodeData>();
		uninitializedDecorators.AddRange(decorations);
		
		// These are declared outside both loops, so when normal or height arrays are shorter than
		// the points, the last value read carries over to later points and to later decoration
		// nodes. A height is only read when its normal index is in range.
		Vector2 snowNormal = Vector3.up, groundNormal = Vector3.up;
		float snowHeight = 0.0f, groundHeight = 0.0f;
		
		DecorationNodeData decoration;
		foreach(NodeData extraDecorationData in decorations) {
			if(extraDecorationData == null) {
				continue;
			}
			decoration = (DecorationNodeData)extraDecorationData;
			if(decoration.Manual) {
				float[] decX = decoration.X;
				float[] decY = decoration.Y;
				float[] decRotations = decoration.Rotations;
				float[] decScales = decoration.Scales;
				
				// The count is the longest of the four arrays, and GetSafe repeats the last
				// element of shorter ones. If X has 3 entries and Y has 1, all three decorations
				// use Y[0]. Empty arrays give 0, or a scale of 1.
				int count = Mathf.Max(new [] { decX.Length, decY.Length, decRotations.Length, decScales.Length });
				for(int i = 0; i < count; i++) {
					SimpleTransform t = new SimpleTransform();
					t.Position = new Vector3(decX.GetSafe(i), decY.GetSafe(i), 0);
					t.Rotation = Vector3.forward * decRotations.GetSafe(i);
					t.Scale = Vector3.one * decScales.GetSafe(i, 1.0f);
					t.Target = decoration.ChoosePrefab();
					
					gameObjects.Add(t);
				}
			}else{
				for(int i = 0; i < points.Length; i++) {
					Vector2 point = points[i];

					if(snowNormals != null && i < snowNormals.Length) {
						snowNormal = snowNormals[i];
						if(snowHeights != null && i < snowHeights.Length) {
							snowHeight = snowHeights[i];
						}
					}
					// snowPoint lies along the snow normal above the point, and groundPoint lies
					// against the ground normal below it.
					Vector2 snowPoint = point + snowNormal * snowHeight;
				
					if(groundNormals != null && i < groundNormals.Length) {
						groundNormal = groundNormals[i];
						if(groundHeights != null && i < groundHeights.Length) {
							groundHeight = groundHeights[i];
						}
					}
					Vector2 groundPoint = point - groundNormal * groundHeight;
				
					if(uninitializedDecorators.Contains(decoration)) {
						decoration.StartNewSegment(point, snowPoint, groundPoint);
						uninitializedDecorators.Remove(decoration);
					}

					gameObjects.AddRange(decoration.SpawnGameObjects(point, snowPoint, groundPoint));
				}
			}
		}
		
		return gameObjects;
	}

	/// <summary>
	/// Casts each element to T, and a null input gives null.
	/// </summary>
	private T[] GetTypedArray<T>(object[] array) {
		T[] result = null;
		if(array != null) {
			result = new T[array.Length];
			int i = 0;
			foreach(object o in array) {
				result[i++] = (T)o;
			}
		}

		return result;
	}
	
	/// <summary>
	/// Entries beyond the shorter array are ignored. Each point is compared with the current
	/// HighestPoint and LowestPoint, so the result depends on their earlier values.
	/// </summary>
	private Vector2[] MakePoints(float[] x, float[] y) {
		int length = Mathf.Min(x.Length, y.Length);
		Vector2[] points = new Vector2[length];
		for(int i = 0; i < length; i++) {
			Vector3 point = (Vector3)(points[i] = new Vector2(x[i], y[i]));
			if(point.y > HighestPoint.y) {
				HighestPoint = point;
			}
			if(point.y < LowestPoint.y) {
				LowestPoint = point;
			}
		}
		return points;
	}
	
	/// <summary>
	/// Reuses MakePoints but restores the extremes, so normals never count as terrain points.
	/// </summary>
	private Vector2[] MakeNormals(float[] x, float[] y) {
		Vector2 highest = HighestPoint, lowest = LowestPoint;
		Vector2[] normals = MakePoints(x, y);
		HighestPoint = highest;
		LowestPoint = lowest;
		return normals;
	}
	
	/// <summary>
	/// Gives count copies of one vector and leaves the extremes untouched.
	/// </summary>
	private Vector2[] MakePoints(float x, float y, int count) {
		Vector2[] points = new Vector2[count];
		for(int i = 0; i < count; i++) {
			points[i] = new Vector2(x, y);
		}
		return points;
	}
	
	private float[] FillFloats(float value, int count) {
		float[] result = new float[count];
		for(int i = 0; i < count; i++) {
			result[i] = value;
		}
		return result;
	}

	/// <summary>
	/// Builds a strip with a pair of vertices per point: the point, and the point offset along its
	/// normal by its height. The physics polygon walks the base points forward, then the offset
	/// points back. For 3 points there are 6 vertices and 12 triangle indices, and the polygon runs
	/// base0, base1, base2, top2, top1, top0.
	/// </summary>
	private MeshInfo CreateCoordinates(Vector2[] points, TextureInfo textureInfo = null, Vector2[] normals = null, float[] heights = null, float ZOffset = 0, bool aboveGround = false) {
		if(points == null) {
			points = new Vector2[2];
		}
		
		// Ground heights are applied against the normal and snow heights along it.
		int heightDirection = aboveGround ? 1 : -1;
		
		int breakIndex = Mathf.Max(0, points.Length - 1);
		
		MeshInfo meshInfo = new MeshInfo();
		
		meshInfo.Material = textureInfo.Material;
		
		int vertexCount = breakIndex * 2 + 2;
		
		Vector3[] coords = meshInfo.Verts = new Vector3[vertexCount];
		Vector2[] uvs = meshInfo.UVs = new Vector2[vertexCount];
		int[] tris = meshInfo.Tris = new int[breakIndex * 6];
		Vector2[] physicsPolygon = meshInfo.PhysicsPolygon = new Vector2[vertexCount];
		
		int ci = 0;
		
		int ti = 0;
		// With no normals every offset points down. A single normal applies to every point, and
		// otherwise each point uses its own.
		Vector3 normal0 = Vector3.down, normal1 = Vector3.down;
		bool useNormals = normals != null && normals.Length > 0;
		if(useNormals) {
			normal0 = normal1 = Vector3.up;
		}
		
		Vector3 zOffset = new Vector3(0, 0, ZOffset);
		
		float height0 = 0, height1 = 0;
		int maxHeight = 0;
		
		// Heights shorter than the points repeat their last value. An empty heights array makes
		// maxHeight -1, so every height stays 0.
		if(heights != null) {
			maxHeight = heights.Length - 1;
		}
		
		for(int i = 0; i < breakIndex; i++) {
			if(useNormals) {
				normal0 = normals[normals.Length > 1 ? i : 0];
				if(normals.Length > 1) {
					normal1 = normals[i + 1];
				} else {
					normal1 = normals[0];
				}
			}
			
			if(heights != null && maxHeight >= 0) {
				height0 = heights[Mathf.Min(i, maxHeight)] * heightDirection;
				height1 = heights[Mathf.Min(i + 1, maxHeight)] * heightDirection;
			}
			
			// Each segment writes the pair for its second point, and only the first segment also
			// writes the first pair, so neighbouring segments share vertices.
			ci = i * 2;
			if(i == 0) {
				physicsPolygon[i] = coords[ci + 0] = (Vector3)points[i] + zOffset;
				physicsPolygon[vertexCount - i - 1] = coords[ci + 1] = (Vector3)points[i] + normal0 * height0 + zOffset;
			}
			physicsPolygon[i + 1] = coords[ci + 2] = (Vector3)points[i + 1] + zOffset;
			physicsPolygon[vertexCount - i - 2] = coords[ci + 3] = (Vector3)points[i + 1] + normal1 * height1 + zOffset;
			float p0x = points[i].x;
			float p1x = points[i + 1].x;
			
			if(textureInfo == null) {
				if(i == 0) {
					uvs[ci + 0] = new Vector2(p0x, 0);
					uvs[ci + 1] = new Vector2(p0x, 1);
				}
				uvs[ci + 2] = new Vector2(p1x, 0);
				uvs[ci + 3] = new Vector2(p1x, 1);
			} else {
				// Without textureInfo, u is world x and v runs from 0 to 1. Stretch puts the top
				// edge at 1 divided by YScale, and FollowY uses the signed height over yScale. The
				// follow fit uses point y plus the fractional part of localPosition over the
				// scale, so localPosition.x 25 with xScale 10 adds 0.5.
				float xScale = textureInfo.XScale, yScale = textureInfo.YScale;
				
				float localScale0 = p0x / xScale, localScale1 = p1x / xScale;
				
				if(textureInfo.Fit == TextureFit.Stretch) {
					float heightScale = 1.0f / textureInfo.YScale;
					if(i == 0) {
						uvs[ci + 0] = new Vector2(localScale0, 0);
						uvs[ci + 1] = new Vector2(localScale0, heightScale);
					}
					uvs[ci + 2] = new Vector2(localScale1, 0);
					uvs[ci + 3] = new Vector2(localScale1, heightScale);
				} else if(textureInfo.Fit == TextureFit.FollowY) {
					if(i == 0) {
						uvs[ci + 0] = new Vector2(localScale0, 0);
						uvs[ci + 1] = new Vector2(localScale0, height0 / yScale);
					}
					uvs[ci + 2] = new Vector2(localScale1, 0);
					uvs[ci + 3] = new Vector2(localScale1, height1 / yScale);
				} else { // follow
					float p0y = points[i].y, p1y = points[i + 1].y;
					
					float x = localPosition.x / xScale;
					x -= Mathf.Floor(x);
					float y = localPosition.y / yScale;
					y -= Mathf.Floor(y);
					
					if(i == 0) {
						uvs[ci + 0] = new Vector2(localScale0 + x, p0y / yScale + y);
						uvs[ci + 1] = new Vector2(localScale0 + x, (p0y + height0) / yScale + y);
					}
					uvs[ci + 2] = new Vector2(localScale1 + x, p1y / yScale + y);
					uvs[ci + 3] = new Vector2(localScale1 + x, (p1y + height1) / yScale + y);
				}
			}
			ti = i * 6;
			
			// Snow reverses the triangle order of ground. Because its offset points the other way,
			// both come out with the same winding.
			if(aboveGround) {
				tris[ti] = ci + 1;
				tris[ti + 1] = ci + 2;
				tris[ti + 2] = ci + 0;
			
				tris[ti + 3] = ci + 2;
				tris[ti + 4] = ci + 1;
				tris[ti + 5] = ci + 3;
			} else {
				tris[ti] = ci + 0;
				tris[ti + 1] = ci + 2;
				tris[ti + 2] = ci + 1;
			
				tris[ti + 3] = ci + 3;
				tris[ti + 4] = ci + 1;
				tris[ti + 5] = ci + 2;
			}
		}
		
		return meshInfo;
	}

}
