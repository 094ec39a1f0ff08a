using System;

/// <summary>
/// A node that ObleViaNodePrefab.Choose can pick from an array: by Weight, forced at the chunk
/// indices in Overrides, and keeping BlackListForNext (and itself unless AllowConsecutives) out of
/// the next pick.
/// </summary>
[Serializable]
public class ChoosableNodeData : NodeData
{
	[NodeInput]
	public float Weight = 1;
	[NodeInput]
	public int[] Overrides;
	[NodeCollection]
	public NodeData[] BlackListForNext;
	[NodeInput]
	public bool AllowConsecutives = true;
}
