/*
 * Node that outputs a slice of a float or int input array, the Integer toggle choosing which pair
 * is shown; both outputs go through RangeSubset, which clamps the range into the array.
 */
using System;
using UnityEngine;
[Serializable]
public class SubsetArrayNodeData : NodeData
{
    [NodeMemberToggle(HideOn = new string[] { "FloatArrayInput", "FloatArrayOutput" }, HideOff = new string[] { "IntArrayInput", "IntArrayOutput" })]
    public bool Integer;
    [NodeInput(DisplayName = "Input")]
    public float[] FloatArrayInput;

    [NodeInput(DisplayName = "Input")]
    public int[] IntArrayInput;
    [NodeInput]
    public int StartIndex;
    [NodeInput]
    public int Length;
    [NodeOutput(DisplayName = "Output")]
    public float[] FloatArrayOutput
    {
        get
        {
            return FloatArrayInput.RangeSubset(StartIndex, Length);
        }
        set { }
    }
    [NodeOutput(DisplayName = "Output")]
    public int[] IntArrayOutput
    {
        get
        {
            return IntArrayInput.RangeSubset(StartIndex, Length);
        }
        set { }
    }
}
static class SubsetArrayExtension
{
    public static T[] RangeSubset<T>(this T[] array, int startIndex, int length)
    {
        // Start is clamped into the array and length to what remains: for an array of 5, start 7
        // and length 4 become start 4 and length 1; an empty array gives an empty result.
        startIndex = array.Length > 0 ? Mathf.Clamp(startIndex, 0, array.Length - 1) : 0;
        length = Mathf.Clamp(length, 0, array.Length - startIndex);
        T[] subset = new T[length];
        Array.Copy(array, startIndex, subset, 0, length);
        return subset;
    }

}
