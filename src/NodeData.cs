using System;
using System.Text;
using UnityEngine;

/// <summary>
/// Base of the level generator's graph nodes. NodeEvaluator fills a node's inputs from its
/// connections, reads its outputs, and steps it with UpdateValues once per generated chunk.
/// </summary>
[Serializable]
public class NodeData : MonoBehaviour
{
	[HideInInspector]
	public bool TestEnabled;

	/// <summary>
	/// Draws the values for the next chunk.
	/// </summary>
	public virtual void UpdateValues()
	{
	}

	/// <summary>
	/// Restarts the node; a null random means unseeded.
	/// </summary>
	public virtual void ResetValues(System.Random random)
	{
	}

	public virtual void Test()
	{
	}

	void Start()
	{
		// EnableNodeTests turns this on for its children.
		if(TestEnabled)
			Test();
	}

	protected bool TestArrayEquals<T>(T[] a, T[] b)
	{
		if(a == null || b == null)
			return a == b;
		if(a.Length != b.Length)
			return false;
		for(int i = 0; i < a.Length; i++)
		{
			if(!Equals(a[i], b[i]))
				return false;
		}
		return true;
	}

	protected string ArraytoString<T>(T[] array)
	{
		if(array == null)
			return "null";
		StringBuilder builder = new StringBuilder("[");
		for(int i = 0; i < array.Length; i++)
		{
			if(i > 0)
				builder.Append(", ");
			builder.Append(array[i]);
		}
		return builder.Append("]").ToString();
	}
}
