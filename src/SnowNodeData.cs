using System;
using UnityEngine;

/// <summary>
/// Snow laid over a ground line: per point normal, depth and physics column size.
/// </summary>
[Serializable]
[NodeWindow("Snow")]
public class SnowNodeData : ChoosableNodeData
{
	[NodeInput]
	public float[] NormalsX = new float[0];
	[NodeInput]
	public float[] NormalsY = new float[0];
	[NodeInput]
	public float[] Heights = new float[0];
	[NodeInput]
	public float[] Sizes;

	[NodeInput]
	public float TextureScaleX = 1;
	[NodeInput]
	public float TextureScaleY = 1;
	public TextureFit TextureFit = TextureFit.StretchY;
	public Material OverrideMaterial;
}
