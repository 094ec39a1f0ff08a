using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Evaluates a node graph. Evaluate pulls a node's inputs: each connection into the node first has
/// its source evaluated, then copies the source member into the destination member. The nodes a
/// node refers to (NodeData fields and arrays) are evaluated after it, each node once per call.
/// UpdateNodes steps every node to its next values.
/// </summary>
public class NodeEvaluator
{
	private NodeData[] datas;
	private Dictionary<NodeData, List<NodeConnection>> incoming = new Dictionary<NodeData, List<NodeConnection>>();
	private HashSet<NodeData> evaluated = new HashSet<NodeData>();

	public NodeEvaluator(NodePrefab prefab)
	{
		datas = prefab.Datas;
		foreach(NodeConnection connection in prefab.Connections)
		{
			List<NodeConnection> list;
			if(!incoming.TryGetValue(connection.DestinationData, out list))
				incoming[connection.DestinationData] = list = new List<NodeConnection>();
			list.Add(connection);
		}
	}

	public void ResetNodes(System.Random random)
	{
		foreach(NodeData data in datas)
			data.ResetValues(random);
	}

	public void Evaluate(NodeData node)
	{
		evaluated.Clear();
		EvaluateNode(node);
	}

	public void UpdateNodes()
	{
		foreach(NodeData data in datas)
			data.UpdateValues();
	}

	private void EvaluateNode(NodeData node)
	{
		if(node == null || !evaluated.Add(node))
			return;

		List<NodeConnection> connections;
		if(incoming.TryGetValue(node, out connections))
		{
			foreach(NodeConnection connection in connections)
			{
				EvaluateNode(connection.SourceData);
				connection.DestinationValue = connection.SourceValue;
			}
		}

		foreach(FieldInfo field in node.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			if(typeof(NodeData).IsAssignableFrom(field.FieldType))
			{
				EvaluateNode((NodeData)field.GetValue(node));
			}
			else if(field.FieldType == typeof(NodeData[]))
			{
				NodeData[] children = (NodeData[])field.GetValue(node);
				if(children != null)
				{
					foreach(NodeData child in children)
						EvaluateNode(child);
				}
			}
		}
	}
}
