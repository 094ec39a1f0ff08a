using System;
using UnityEngine;

/// <summary>
/// The root of a level's graph: the land pieces to choose from and the level-wide materials, ground
/// depth and layer scales that ChunkData and ObleViaLevel read.
/// </summary>
[Serializable]
[NodeWindow("Level Generator")]
public class LevelGeneratorNodeData : NodeData
{
	[NodeCollection(NodeDataType = typeof(LandNodeData))]
	public NodeData[] LandData = new NodeData[0];

	[NodeInput(DisplayName = "Background Scale")]
	public float BackgroundScaleFactor = 1;
	[NodeInput(DisplayName = "Foreground Scale")]
	public float ForegroundScaleFactor = 1;
	[NodeInput]
	public float GroundHeight = 10;

	public Material GroundMaterial;
	public Material SnowMaterial;
	public PhysicsMaterial2D GroundPhysicsMaterial;
	public PhysicsMaterial2D SnowPhysicsMaterial;
	public GameObject ImpactParticle;
}
