/*
 * Node that outputs an AnimationCurve, either edited by hand (Manual) or built from input arrays.
 * Reading GeneratedCurve rebuilds it: one key per X value, with Y and tangents taken from their
 * arrays by the same index, then optionally smoothed.
 */
using System;
using UnityEngine;

[Serializable]
[NodeWindowAttribute("Curve")]
public class CurveNodeData : NodeData {
    /// <summary>
    /// On hides the array inputs and the generated curve, leaving the editable ManualCurve; off
    /// hides ManualCurve.
    /// </summary>
    [NodeMemberToggleAttribute(HideOff = new string[] { "ManualCurve"}, HideOn = new string[] { "XPositionArray", "YPositionArray", "TangentArray", "GeneratedCurve" })]
	public bool Manual;

	[NodeInputAttribute(DisplayName = "X")]
    public float[] XPositionArray;

	[NodeInputAttribute(DisplayName = "Y")]
    public float[] YPositionArray;

	[NodeMemberToggleAttribute(HideOff = new string[] { "TangentSmoothing" }, HideOn = new string[] { "FreeTangents", "TangentInArray", "TangentOutArray", "TangentArray" })]
	public bool SmoothTangents;

	[NodeInputAttribute]
	public float TangentSmoothing;

	[NodeMemberToggleAttribute(HideOff = new string[] { "TangentInArray", "TangentOutArray" }, HideOn = new string[] { "TangentArray" })]
	public bool FreeTangents;

	[NodeInputAttribute(DisplayName = "Tangents")]
    public float[] TangentArray;

	[NodeInputAttribute(DisplayName = "Tangents In")]
	public float[] TangentInArray;

	[NodeInputAttribute(DisplayName = "Tangents Out")]
	public float[] TangentOutArray;

	/// <summary>
	/// Reused between rebuilds while the key count stays the same.
	/// </summary>
	[SerializeField]
	Keyframe[] keys;
    
	[NodeOutputAttribute(DisplayName = "", Editable = true)]
	public AnimationCurve ManualCurve;

	[SerializeField]
    private AnimationCurve generatedCurve;
    [NodeOutputAttribute(DisplayName = "")]
	public AnimationCurve GeneratedCurve {
        get {
            RecalculateCurve();
            return generatedCurve; 
        }
        set { }
    }

    public CurveNodeData() {

    }

    void RecalculateCurve() {
        if (generatedCurve == null) {
            generatedCurve = new AnimationCurve();
        }
        int length = 0;
        if (XPositionArray != null) {
            length = XPositionArray.Length;
        }
		if (keys == null || keys.Length != length) {
			keys = new Keyframe[length];
		}
        // X sets the key count, and a null or shorter Y or tangent array gives 0 for missing
        // entries, so X {0,1,2} with Y {5} yields keys (0,5), (1,0) and (2,0).
        for (int i = 0; i < length; i++) {
            float x = XPositionArray[i];
            float y;
            if (YPositionArray != null && i < YPositionArray.Length) {
                y = YPositionArray[i];
            } else {
                y = 0;
            }
            float tangentIn;

            float tangentOut;
			// FreeTangents reads separate in and out arrays; otherwise one TangentArray value
			// serves both sides.
			if (FreeTangents) {
				if (TangentInArray != null && i < TangentInArray.Length)
					tangentIn = TangentInArray[i];
				else
					tangentIn = 0;
				if (TangentOutArray != null && i < TangentOutArray.Length)
					tangentOut = TangentOutArray[i];
				else
					tangentOut = 0;
			}
			else if (TangentArray != null && i < TangentArray.Length) {
                tangentOut = tangentIn = TangentArray[i];
            } else {
                tangentOut = tangentIn = 0;
            }
                
            keys[i] = new Keyframe(x, y, tangentIn, tangentOut);
        }
        generatedCurve.keys = keys;

        // Smoothing runs after the keys are assigned and replaces their tangents, using
        // TangentSmoothing as the weight for every key.
        if (SmoothTangents) {
            for (int i = 0; i < length; i++) {
                generatedCurve.SmoothTangents(i, TangentSmoothing);
            }
        }
    }
}
