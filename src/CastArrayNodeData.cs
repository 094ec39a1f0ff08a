/*
 * Node that converts arrays between float and int: with Integer on it reads the float input and
 * shows the int output, otherwise it reads the int input and shows the float output. Each output
 * is rebuilt on every read, and a null input yields this instance's shared empty array.
 */
using System;
using UnityEngine;

[Serializable]
[NodeWindowAttribute("Cast Array")]
public class CastArrayNodeData : NodeData {
	[NodeMemberToggleAttribute(HideOff = new string[] { "FloatArrayIn", "IntArrayOut" }, HideOn = new string[] { "IntArrayIn", "FloatArrayOut" })]
	public bool Integer;
	
	[NodeInputAttribute(DisplayName = "Int Input")]
	public int[] IntArrayIn;

	[NodeOutputAttribute(DisplayName = "Int Output")]
	public int[] IntArrayOut {
		get { 
			if (FloatArrayIn == null)
				return emptyIntArray;
			else {
				return Array.ConvertAll(FloatArrayIn, FloatToInt);
			}
		}
		set { }
	}

	[NodeInputAttribute(DisplayName = "Float Input")]
	public float[] FloatArrayIn;
	
	[NodeOutputAttribute(DisplayName = "Float Output")]
	public float[] FloatArrayOut {
		get {
			if (IntArrayIn == null)
				return emptyFloatArray;
			else {
				return Array.ConvertAll(IntArrayIn, IntToFloat);
			}
		}
		set { }
	}

	private int[] emptyIntArray = new int[0];
	private float[] emptyFloatArray = new float[0];

	private float IntToFloat(int input) {
		return input;
	}
	/// <summary>
	/// Truncates toward zero: 2.7 gives 2 and -2.7 gives -2.
	/// </summary>
	private int FloatToInt(float input) {
		return (int)input;
	}
}
