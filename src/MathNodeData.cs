/*
 * Defines the base node for two-operand math. A subclass supplies the float and int operations,
 * and each Result output calls the matching operation on its own pair of inputs.
 */
using System;
using UnityEngine;

/// <summary>
/// A binary operation on A and B; Integer picks the int or the float pair.
/// </summary>
[Serializable]
public abstract class MathNodeData : NodeData {
	/// <summary>
	/// Integer only switches which fields the editor shows; both results can still be read whatever
	/// its value.
	/// </summary>
	[NodeMemberToggleAttribute(HideOff = new string[] { "IntA", "IntB", "IntResult" }, HideOn = new string[] { "FloatA", "FloatB", "FloatResult" })]
	public bool Integer;

	[NodeInputAttribute(DisplayName = "A")]
	public float FloatA;
	[NodeInputAttribute(DisplayName = "B")]
	public float FloatB;
	[NodeInputAttribute(DisplayName = "A")]
	public int IntA;
	[NodeInputAttribute(DisplayName = "B")]
	public int IntB;

	/// <summary>
	/// The result is recomputed from the inputs on every read. The empty setter means any value
	/// assigned to it is discarded.
	/// </summary>
	[NodeOutputAttribute(DisplayName = "Result")]
	public float FloatResult {
		get { return DoFloatOperation(FloatA, FloatB); }
		set{}
	}

	[NodeOutputAttribute(DisplayName = "Result")]
	public int IntResult {
		get { return DoIntOperation(IntA, IntB); }
		set{}
	}

	/// <summary>
	/// Subclasses define the operation once for floats and once for ints.
	/// </summary>
	protected abstract float DoFloatOperation(float a, float b);

	protected abstract int DoIntOperation(int a, int b);
}
