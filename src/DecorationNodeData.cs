using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places decoration prefabs. Manual ones stand at the given X/Y with their rotations and scales.
/// Others are spawned along a line's points: the first at Offset past the segment start, then one
/// each time Spacing has been covered, on the snow or the ground surface, raised by Height.
/// </summary>
[Serializable]
[NodeWindow("Decoration")]
public class DecorationNodeData : NodeData
{
	public GameObject[] Prefabs = new GameObject[0];

	[NodeMemberToggle(HideOff = new string[] { "X", "Y", "Rotations", "Scales" }, HideOn = new string[] { "Spacing", "Offset", "Height", "OnSnow" })]
	public bool Manual;
	[NodeInput]
	public float[] X = new float[0];
	[NodeInput]
	public float[] Y = new float[0];
	[NodeInput]
	public float[] Rotations = new float[0];
	[NodeInput]
	public float[] Scales = new float[0];

	[NodeInput]
	public float Spacing = 10;
	[NodeInput]
	public float Offset;
	[NodeInput]
	public float Height;
	[NodeInput]
	public bool OnSnow = true;

	private System.Random random = new System.Random();
	private float nextX;
	private static System.Random Randomizer = new System.Random();

	public override void ResetValues(System.Random systemRandom)
	{
		random = new System.Random((systemRandom ?? Randomizer).Next());
	}

	/// <summary>
	/// A random one of Prefabs, or null when there are none.
	/// </summary>
	public GameObject ChoosePrefab()
	{
		if(Prefabs == null || Prefabs.Length == 0)
			return null;
		return Prefabs[random.Next(Prefabs.Length)];
	}

	public void StartNewSegment(Vector2 point, Vector2 snowPoint, Vector2 groundPoint)
	{
		nextX = point.x + Offset;
	}

	public IEnumerable<SimpleTransform> SpawnGameObjects(Vector2 point, Vector2 snowPoint, Vector2 groundPoint)
	{
		if(point.x < nextX || Spacing <= 0)
			yield break;
		nextX = point.x + Spacing;

		SimpleTransform t = new SimpleTransform();
		t.Position = (Vector3)(OnSnow ? snowPoint : point) + Vector3.up * Height;
		t.Rotation = Vector3.zero;
		t.Scale = Vector3.one;
		t.Target = ChoosePrefab();
		yield return t;
	}
}
