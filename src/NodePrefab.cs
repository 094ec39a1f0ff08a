using UnityEngine;

/// <summary>
/// Holds a node graph: the nodes and the connections found on this object and its children.
/// </summary>
public class NodePrefab : MonoBehaviour
{
	public NodeData[] Datas
	{
		get { return GetComponentsInChildren<NodeData>(true); }
	}

	public NodeConnection[] Connections
	{
		get { return GetComponentsInChildren<NodeConnection>(true); }
	}
}
