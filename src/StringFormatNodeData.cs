using System;

[NodeWindow("String Formatter")]
[Serializable]
public class StringFormatNodeData : NodeData
{
    [NodeInput]
    public string Format;
    [NodeInput]
    public float[] Numbers;
    [NodeOutput]
    public string Result
    {
        get
        {
            int length = Numbers.Length;
            object[] objectArray = new object[length];
            for (int i = 0; i < length; i++)
            {
                // Numbers stay numeric, so numeric specifiers such as {0:F2} in Format apply
                // to them.
                objectArray[i] = Numbers[i];
            }
            return string.Format(Format, objectArray);
        }
        set { }
    }
}
