using System;
using UnityEngine;

/// <summary>
/// An extra piece of land in a chunk (a floating ledge or a rock), with its own outline, snow and
/// game-layer decorations.
/// </summary>
[Serializable]
[NodeWindow("Blob")]
public class BlobNodeData : NodeData
{
	[NodeInput]
	public float[] PointsX = new float[0];
	[NodeInput]
	public float[] PointsY = new float[0];
	[NodeInput]
	public float[] NormalsX = new float[0];
	[NodeInput]
	public float[] NormalsY = new float[0];
	[NodeInput]
	public float[] Heights = new float[0];

	[NodeInput]
	public float TextureScaleX = 1;
	[NodeInput]
	public float TextureScaleY = 1;
	public TextureFit TextureFit = TextureFit.StretchY;
	public Material BlobMaterial;

	[NodeCollection(NodeDataType = typeof(SnowNodeData))]
	public NodeData[] SnowData = new NodeData[0];
	[NodeInput]
	public bool Physics = true;
	[NodeInput]
	public float ZOffset;
	[NodeCollection(NodeDataType = typeof(DecorationNodeData))]
	public NodeData[] GameLayerDecorationData = new NodeData[0];
}
