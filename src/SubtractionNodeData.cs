/*
 * Node computing A minus B for floats and ints by overriding MathNodeData's two operation hooks.
 */
using System;

[NodeWindow("A - B = Result")]
[Serializable]
public class SubtractionNodeData : MathNodeData
{
    protected override float DoFloatOperation(float a, float b)
    {
        return a - b;
    }
    protected override int DoIntOperation(int a, int b)
    {
        return a - b;
    }
}
