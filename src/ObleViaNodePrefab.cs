/*
 * Picks node data at random by weight for level generation, and remembers for each array which
 * nodes the previous pick rules out next. Choose reads and rewrites the blacklist kept for the
 * exact array instance it is given. Reset clears every blacklist and SetRandomSeed replaces the
 * generator; ObleViaLevel calls both on each level reset.
 */
using System.Linq;
using System;
using System.Collections.Generic;

public class ObleViaNodePrefab : NodePrefab
{
    public LevelGeneratorNodeData Level;
    Random Randomizer = new Random(0);

    /// <summary>
    /// Keyed by array reference, so an array with equal contents but a different instance gets its
    /// own list.
    /// </summary>
    Dictionary<NodeData[], List<NodeData>> nodeBlackList = new Dictionary<NodeData[], List<NodeData>>();

    public NodeData Choose(NodeData[] array, int index)
    {
        if (CollectionIsEmpty(array))
            return null;
        
        List<NodeData> allowedData = new List<NodeData>(array.Where(d => d != null));
        if (!nodeBlackList.ContainsKey(array))
            nodeBlackList.Add(array, new List<NodeData>());
        // The blacklist is applied only while it is shorter than the candidate list, so a
        // blacklist naming every candidate leaves them all allowed.
        if (allowedData.Count > nodeBlackList[array].Count)
        {
            foreach (NodeData nodeData in nodeBlackList[array])
            {
                allowedData.Remove(nodeData);
            }
        }
    
        NodeData overrideNode = null;
        float totalWeight = 0.0f;
        // Every entry must be ChoosableNodeData or the cast throws. A node whose Overrides
        // contains index is returned regardless of weight, and the last such node wins.
        foreach (NodeData data in allowedData)
        {
            ChoosableNodeData choosableData = (ChoosableNodeData)data;
            if (choosableData.Overrides != null && Array.IndexOf(choosableData.Overrides, index) >= 0)
            {
                overrideNode = data;
            }
            totalWeight += choosableData.Weight;
        }

        // When all weights are zero the pick is uniform, and the blacklist is left unchanged.
        if (totalWeight == 0.0f)
        {
            NodeData returnData = allowedData[Randomizer.Next(allowedData.Count)];
            return (overrideNode == null) ? returnData : overrideNode;
        }
        

        // Weights are subtracted until r drops to zero or below. With weights 1 and 3 and r of
        // 2.5, r becomes 1.5 and then -1.5, so the second node is picked.
        float r = (float)Randomizer.NextDouble() * totalWeight;
        int iterator = 0;
        do
        {
            r -= ((ChoosableNodeData)allowedData[iterator]).Weight;
            iterator += 1;
        } while (iterator < allowedData.Count && r > 0.0f);

        ChoosableNodeData chosen = ((ChoosableNodeData)allowedData[iterator - 1]);
        // The blacklist is rebuilt from the weighted pick even when an override node is returned.
        nodeBlackList[array].Clear();

        NodeData[] blackListForNext = chosen.BlackListForNext;
        if (blackListForNext != null)
        {
            nodeBlackList[array].AddRange(blackListForNext);
        }
        
        if (!chosen.AllowConsecutives)
        {
            nodeBlackList[array].Add(chosen);
        }


        return (overrideNode == null) ? chosen : overrideNode;
    }

    bool CollectionIsEmpty(System.Collections.ICollection array)
    {
        if (array == null)
            return true;
        foreach (object obj in array)
        {
            if (obj != null)
                return false;
        }
        return true;
    }

    public void SetRandomSeed(int seed)
    {
        Randomizer = new Random(seed);
    }
    public void Reset()
    {
        nodeBlackList.Clear();
    }
    public void SetContexts(GameSceneController controller)
    {
        foreach (NodeData data in Datas)
        {
            if (data is ExpressionEvaluatorNodeData) {
                ((ExpressionEvaluatorNodeData)data).GlobalContext = controller.SaveGame.Variables.GlobalContext;
                ((ExpressionEvaluatorNodeData)data).LocalContext = controller.SaveGame.Variables.LocalContext;
            }
        }
    }
}
