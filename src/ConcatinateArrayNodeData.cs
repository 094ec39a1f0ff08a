/*
 * Node that joins two arrays end to end, as int or float according to the Integer toggle; a null
 * input counts as empty, and every read of a result builds a new array.
 */
using System;
using UnityEngine;

[Serializable]
[NodeWindowAttribute("Concatenate Arrays")]
public class ConcatinateArrayNodeData : NodeData {
	[NodeMemberToggleAttribute(HideOff = new string[] { "FirstIntArray", "SecondIntArray", "ResultIntArray" }, HideOn = new string[] { "FirstFloatArray", "SecondFloatArray", "ResultFloatArray" })]
	public bool Integer;


	[NodeInputAttribute(DisplayName = "First Array")]
	public float[] FirstFloatArray;

	[NodeInputAttribute(DisplayName = "Second Array")]
	public float[] SecondFloatArray;

	[NodeInputAttribute(DisplayName = "First Array")]
	public int[] FirstIntArray;

	[NodeInputAttribute(DisplayName = "Second Array")]
	public int[] SecondIntArray;

	[NodeOutputAttribute(DisplayName = "Result")]
	public float[] ResultFloatArray {
		get {
			// Initialize arrays
			int sizeOfFloat = sizeof(float);
			int firstLengthOfBytes = 0;
			int firstLength;
			int secondLength;
			// Zeroes all four counters, so a null array adds nothing.
			int secondLengthOfBytes = secondLength = firstLength = secondLengthOfBytes = firstLengthOfBytes = 0;
			if (FirstFloatArray != null) {
				firstLength = FirstFloatArray.Length;
				firstLengthOfBytes = firstLength * sizeOfFloat;
			}
			if (SecondFloatArray != null) {
				secondLength = SecondFloatArray.Length;
				secondLengthOfBytes = secondLength * sizeOfFloat;
			}
			float[] toReturn = new float[firstLength + secondLength];

			// get the result
			if (firstLength > 0)
				Buffer.BlockCopy(FirstFloatArray, 0, toReturn, 0, firstLengthOfBytes);
			// Buffer.BlockCopy counts in bytes, so the second array starts at firstLength * 4;
			// with three floats in the first array, it is copied from byte 12, which is element 3.
			if (secondLength > 0)
				Buffer.BlockCopy(SecondFloatArray, 0, toReturn, firstLengthOfBytes, secondLengthOfBytes);

			return toReturn;
		}
		set { }
	}

	[NodeOutputAttribute(DisplayName = "Result")]
	public int[] ResultIntArray {
		get { 
			int sizeOfInt = sizeof(int);
			int firstLengthOfBytes = 0;
			int firstLength;
			int secondLength;
			int secondLengthOfBytes = secondLength = firstLength = secondLengthOfBytes = firstLengthOfBytes = 0;
			if (FirstIntArray != null) {
				firstLength = FirstIntArray.Length;
				firstLengthOfBytes = firstLength * sizeOfInt;
			}
			if (SecondIntArray != null) {
				secondLength = SecondIntArray.Length;
				secondLengthOfBytes = secondLength * sizeOfInt;
			}
			int[] toReturn = new int[firstLength + secondLength];
			
			// Same byte arithmetic as the float result, at 4 bytes per int; the length checks skip
			// copying for null or empty inputs.
			if (firstLength > 0)
				Buffer.BlockCopy(FirstIntArray, 0, toReturn, 0, firstLengthOfBytes);
			if (secondLength > 0)
				Buffer.BlockCopy(SecondIntArray, 0, toReturn, firstLengthOfBytes, secondLengthOfBytes);
			return toReturn;
		}
		set { }
	}
}
