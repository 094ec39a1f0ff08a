/*
 * Node whose Output returns the Input string unchanged.
 */
using System;

[NodeWindow("String")]
[Serializable]
public class StringNodeData : NodeData
{
    [NodeInput]
    public string Input;

    [NodeOutput]
    public string Output
    {
        get
        {
            return Input;
        }
        set { }
    }
}
