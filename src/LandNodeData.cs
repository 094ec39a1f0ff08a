/*
 * Holds the serialized settings for one piece of land in the node editor. The isPrefab toggle
 * decides which group of fields the editor shows: prefab mode shows the chunk prefab and its
 * override snow, and line mode shows the points, snow and blobs. The texture fields and the three
 * decoration layers show in either mode.
 */
using System;
using UnityEngine;

/// <summary>
/// One choosable stretch of land: either a ready chunk prefab or a ground line with its snow,
/// blobs and decorations.
/// </summary>
[Serializable]
[NodeWindow("Land")]
public class LandNodeData : ChoosableNodeData
{
	/// <summary>
	/// When on, the editor shows ChunkPrefab and OverrideSnowData and hides the points, SnowData
	/// and BlobData. When off, it does the reverse.
	/// </summary>
	[NodeMemberToggle(DisplayName = "Prefab", HideOff = new string[] { "ChunkPrefab", "OverrideSnowData" }, HideOn = new string[] { "PointsX", "PointsY", "SnowData", "BlobData" })]
	public bool isPrefab;
	public ChunkGameObject ChunkPrefab;

	/// <summary>
	/// PointsX and PointsY are paired by index to form the ground line's points.
	/// </summary>
	[NodeInput(DisplayName = "X")]
	public float[] PointsX = new float[0];
	[NodeInput(DisplayName = "Y")]
	public float[] PointsY = new float[0];

	[NodeInput]
	public float TextureScaleX = 1;
	[NodeInput]
	public float TextureScaleY = 1;
	public TextureFit TextureFit = TextureFit.StretchY;
	public Material OverrideMaterial;

	[NodeCollection(NodeDataType = typeof(SnowNodeData))]
	public NodeData[] SnowData = new NodeData[0];
	/// <summary>
	/// This collection is visible only in prefab mode, where it stands in place of SnowData.
	/// </summary>
	[NodeCollection(NodeDataType = typeof(SnowNodeData))]
	public NodeData[] OverrideSnowData = new NodeData[0];
	[NodeCollection(NodeDataType = typeof(BlobNodeData))]
	public NodeData[] BlobData = new NodeData[0];

	[NodeCollection(NodeDataType = typeof(DecorationNodeData))]
	public NodeData[] GameLayerDecorationData = new NodeData[0];
	[NodeCollection(NodeDataType = typeof(DecorationNodeData))]
	public NodeData[] BackgroundLayerDecorationData = new NodeData[0];
	[NodeCollection(NodeDataType = typeof(DecorationNodeData))]
	public NodeData[] ForegroundLayerDecorationData = new NodeData[0];
}
