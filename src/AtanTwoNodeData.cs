/*
 * Math node giving the angle of the point (B, A) in degrees; int mode truncates, so Atan2(1, 2) ≈
 * 26.57 becomes 26.
 */
using System;
using UnityEngine;

[Serializable]
[NodeWindowAttribute("Atan2(A, B) = Degrees //A=Y, B=X")]
public class AtanTwoNodeData : MathNodeData {
    public AtanTwoNodeData() {

    }
    protected override float DoFloatOperation(float a, float b) {
       return Mathf.Atan2(a, b) * Mathf.Rad2Deg;
    }

    protected override int DoIntOperation(int a, int b) {
		return (int)(Mathf.Atan2(a, b) * Mathf.Rad2Deg);
    }
}
