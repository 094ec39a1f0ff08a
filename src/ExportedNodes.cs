/*
 * Unity component holding a list of nodes and the connections between them.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExportedNodes : MonoBehaviour
{
    public List<NodeData> Nodes = new List<NodeData>();
    public List<NodeConnection> Connections = new List<NodeConnection>();
}
