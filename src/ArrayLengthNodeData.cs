/*
 * Node that outputs the element count of the int array when Integer is set, or of the float array
 * otherwise; a null array counts as 0 and writes to Length are discarded.
 */
using System;
using UnityEngine;

[NodeWindowAttribute("Array Length")]
public class ArrayLengthNodeData : NodeData {
	[NodeMemberToggleAttribute(HideOn = new string[] { "FloatArray" }, HideOff = new string[] { "IntArray" })]
	public bool Integer;

	[NodeInputAttribute(DisplayName = "Array")]
	public int[] IntArray;

	[NodeInputAttribute(DisplayName = "Array")]
	public float[] FloatArray;

	[NodeOutputAttribute]
	public int Length {
		get {
			if (Integer) {
				return IntArray == null ? 0 : IntArray.Length;
			}
			else {
				return FloatArray == null ? 0 : FloatArray.Length;
			}
		}
		set { }
	}
}
