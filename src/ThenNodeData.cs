/*
 * Selector node: each Result output returns its A input when Condition is true and its B input
 * otherwise, for floats, ints, their arrays and animation curves. Array and curve results are the
 * input references themselves, not copies. The three toggles only decide which members are hidden;
 * the getters ignore them, and Test checks both branches of each type.
 */
using UnityEngine;
using System;

[NodeWindow("Result = Condition? A : B")]
public class ThenNodeData : NodeData
{
    /// <summary>
    /// Curve on hides every number and array member, including the Array and Integer toggles; off
    /// hides the curve members.
    /// </summary>
    [NodeMemberToggle(HideOn = new string[] { "Array", "Integer", "AFloat", "AInt", "BFloat", "BInt", "IntResult", "FloatResult", "AFloatArray", "AIntArray", "BFloatArray", "BIntArray", "IntArrayResult", "FloatArrayResult" }, HideOff = new string[] { "ACurve", "BCurve", "CurveResult" })]
    public bool Curve;
    /// <summary>
    /// Array on shows the array inputs and outputs in place of the scalar ones.
    /// </summary>
    [NodeMemberToggle(HideOn = new string[] { "AFloat", "AInt", "BFloat", "BInt", "IntResult", "FloatResult" }, HideOff = new string[] { "AFloatArray", "AIntArray", "BFloatArray", "BIntArray", "IntArrayResult", "FloatArrayResult" })]
    public bool Array;
    /// <summary>
    /// Integer on shows the int members and hides the float ones, for scalars and arrays alike.
    /// </summary>
    [NodeMemberToggle(HideOn = new string[] { "AFloat", "BFloat", "AFloatArray", "BFloatArray", "FloatResult", "FloatArrayResult" }, HideOff = new string[] { "AInt", "BInt", "AIntArray", "BIntArray", "IntResult", "IntArrayResult" })]
    public bool Integer;

    [NodeInput]
    public bool Condition;

    [NodeInput(DisplayName = "A")]
    public float AFloat;
    [NodeInput(DisplayName = "A")]
    public int AInt;
    [NodeInput(DisplayName = "A")]
    public float[] AFloatArray;
    [NodeInput(DisplayName = "A")]
    public int[] AIntArray;
    [NodeInput(DisplayName = "A")]
    public AnimationCurve ACurve;
    [NodeInput(DisplayName = "B")]
    public float BFloat;
    [NodeInput(DisplayName = "B")]
    public int BInt;
    [NodeInput(DisplayName = "B")]
    public float[] BFloatArray;
    [NodeInput(DisplayName = "B")]
    public int[] BIntArray;
    [NodeInput(DisplayName = "B")]
    public AnimationCurve BCurve;

    [NodeOutput(DisplayName = "Result")]
    public int[] IntArrayResult
    {
        get
        {
            // Returns the chosen array reference; a null A or B input is returned as null.
            return Condition ? AIntArray : BIntArray;
        }
        set { }
    }
    [NodeOutput(DisplayName = "Result")]
    public float[] FloatArrayResult
    {
        get
        {
            return Condition ? AFloatArray : BFloatArray;
        }
        set { }
    }
    [NodeOutput(DisplayName = "Result")]
    public int IntResult
    {
        get
        {
            return Condition ? AInt : BInt;
        }
        set { }
    }

    [NodeOutput(DisplayName = "Result")]
    public float FloatResult
    {
        get
        {
            return Condition ? AFloat : BFloat;
        }
        set { }
    }

    [NodeOutput(DisplayName = "Result")]
    public AnimationCurve CurveResult
    {
        get
        {
            return Condition ? ACurve : BCurve;
        }
        set { }
    }

    public override void Test()
    {
        bool fail = false;
        Curve = true;
        ACurve = new AnimationCurve();
        BCurve = new AnimationCurve();
        Condition = false;
        // Casts to object so == compares references: with Condition false the result must be
        // BCurve and not ACurve.
        if ((object)CurveResult == (object)ACurve || (object)CurveResult != (object)BCurve)
        {
            IntegrationTest.Fail("Curve False");
            fail = true;
        }
        Condition = true;
        if ((object)CurveResult != (object)ACurve || (object)CurveResult == (object)BCurve)
        {
            IntegrationTest.Fail("Curve True");
            fail = true;
        }

        // Curve stays true here; since the getters ignore the toggles, the numeric checks still
        // read the right fields.
        Array = false;
        Integer = false;
        AFloat = 1f;
        BFloat = 2f;
        Condition = false;
        // With A = 1 and B = 2, false must yield 2 and true must yield 1; the int and array checks
        // below follow the same pattern.
        if (FloatResult == 1f || FloatResult != 2f)
        {
            IntegrationTest.Fail("Float false");
            fail = true;
        }
        Condition = true;
        if (FloatResult != 1f || FloatResult == 2f)
        {
            IntegrationTest.Fail("Float true");
            fail = true;
        }
        AInt = 1;
        BInt = 2;
        Condition = false;
        if (IntResult == 1 || IntResult != 2)
        {
            IntegrationTest.Fail("Integer false");
            fail = true;
        }
        Condition = true;
        if (IntResult != 1 || IntResult == 2)
        {
            IntegrationTest.Fail("Integer true");
            fail = true;
        }

        Array = true;
        Integer = false;
        AFloatArray = new float[] { 1f };
        BFloatArray = new float[] { 2f };
        Condition = false;
        // Arrays are compared by their single element.
        if (FloatArrayResult[0] == 1f || FloatArrayResult[0] != 2f)
        {
            IntegrationTest.Fail("Float[] false");
            fail = true;
        }
        Condition = true;
        if (FloatArrayResult[0] != 1f || FloatArrayResult[0] == 2f)
        {
            IntegrationTest.Fail("Float[] true");
            fail = true;
        }

        AIntArray = new int[] { 1 };
        BIntArray = new int[] { 2 };
        Condition = false;
        if (IntArrayResult[0] == 1 || IntArrayResult[0] != 2)
        {
            IntegrationTest.Fail("Integer[] false");
            fail = true;
        }
        Condition = true;
        if (IntArrayResult[0] != 1 || IntArrayResult[0] == 2)
        {
            IntegrationTest.Fail("Integer[] true");
            fail = true;
        }

        // Pass is reported only if no check above set fail.
        if (!fail)
        {
            IntegrationTest.Pass();
        }
    }
}
