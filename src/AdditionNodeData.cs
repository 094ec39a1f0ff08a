/*
 * Math node that adds its two inputs, as floats or as ints, depending on the node's mode.
 */
using System;
using UnityEngine;

[Serializable]
[NodeWindowAttribute("A + B = Result")]
public class AdditionNodeData : MathNodeData {

	public AdditionNodeData() {

	}

	protected override float DoFloatOperation(float a, float b) {
		return a + b;
	}

	protected override int DoIntOperation(int a, int b) {
		return a + b;
	}
}
