/*
 * Node converting one number: IntOut truncates FloatIn toward zero (3.9 gives 3), FloatOut widens
 * IntIn, which can round ints beyond 2^24, and both setters discard writes.
 */
using System;
using UnityEngine;

[Serializable]
[NodeWindowAttribute("Cast Number")]
public class CastNumberNodeData : NodeData {
	[NodeMemberToggleAttribute(HideOff = new string[] { "FloatIn", "IntOut" }, HideOn = new string[] { "IntIn", "FloatOut" })]
	public bool Integer;
	
	[NodeInputAttribute(DisplayName = "Int Input")]
	public int IntIn;

	[NodeOutputAttribute(DisplayName = "Int Output")]
	public int IntOut {
		get { 
			return (int)FloatIn;
		}
		set{}
	}

	[NodeInputAttribute(DisplayName = "Float Input")]
	public float FloatIn;
	
	[NodeOutputAttribute(DisplayName = "Float Output")]
	public float FloatOut {
		get {
			return IntIn;
		}
		set{}
	}
}
