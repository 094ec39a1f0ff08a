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
                // Numbers become strings first, so numeric specifiers such as {0:F2} in Format do
                // not change them.
                objectArray[i] = string.Format("{0}", Numbers[i]);
            }
            return string.Format(Format, objectArray);
        }
        set { }
    }
}
