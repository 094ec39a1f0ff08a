/*
 * Node whose editable outputs hold a literal float or int array; the Integer toggle hides the
 * float array when on and the int array when off.
 */
using System;
using UnityEngine;

[Serializable]
[NodeWindowAttribute("Array")]
public class ArrayNodeData : NodeData {
	[NodeMemberToggleAttribute(HideOff = new string[] { "IntArrayValue" }, HideOn = new string[] { "FloatArrayValue" })]
	public bool Integer;

	[NodeOutputAttribute(DisplayName = "Float Array", Editable = true)]
	public float[] FloatArrayValue;

	[NodeOutputAttribute(DisplayName = "Int Array", Editable = true)]
	public int[] IntArrayValue;

}
