/*
 * Links a named member of one node to a named member of another and moves values between them by
 * reflection. Each side looks its member up by name on first use and caches the MemberInfo for
 * later calls. Reading SourceValue fetches the source member; setting DestinationValue writes the
 * destination member, or one element of a NodeData array when the name ends in an index.
 */
using System.Reflection;
using UnityEngine;

public class NodeConnection : MonoBehaviour
{

    public NodeData SourceData;
    public string SourceMember;
    public SerializableVector2 SourcePosition;
    public NodeData DestinationData;
    public string DestinationMember;
    public SerializableVector2 DestinationPosition;
    public string ConnectionType = string.Empty;

    MemberInfo sourceMemberInfo;
    MemberInfo destinationMemberInfo;
    /// <summary>
    /// Stays -1 for a plain member; set to the parsed index when DestinationMember has the
    /// Name[index] form.
    /// </summary>
    int destinationIndex = -1;
    public object SourceValue
    {
        get
        {
            if (sourceMemberInfo == null)
            {
                // With no member of that name it logs an error and returns 0 instead of a member
                // value.
                MemberInfo[] memberInos = SourceData.GetType().GetMember(SourceMember);
                if (memberInos.Length > 0)
                    sourceMemberInfo = memberInos[0];
                else
                {
                    Debug.LogError("invalid source member");
                    return 0;
                }
            }
            return ReflectionUtil.GetMemberValue(sourceMemberInfo, SourceData);
        }
    }
    public object DestinationValue
    {
        get
        {
            return 0;
        }
        set
        {
            if (destinationMemberInfo == null)
            {
                MemberInfo[] memberInos = DestinationData.GetType().GetMember(DestinationMember);
                if (memberInos.Length > 0)
                    destinationMemberInfo = memberInos[0];
                else
                {
                    // Name[index] form, e.g. "Inputs[2]": '[' is at 6, the digits start at 7 and
                    // run for 9 - 6 - 2 = 1 character, giving index 2 and member "Inputs".
                    string m = DestinationMember;
                    int indexOf = m.IndexOf("[");
                    destinationIndex = int.Parse(m.Substring(indexOf + 1, m.Length - indexOf - 2));
                    m = m.Substring(0, indexOf);
                    destinationMemberInfo = DestinationData.GetType().GetMember(m)[0];
                }
            }
            if (destinationIndex >= 0)
            {
                NodeData[] destinationArray = (NodeData[])ReflectionUtil.GetMemberValue(destinationMemberInfo, DestinationData);
                destinationArray[destinationIndex] = (NodeData)value;
            }
            else
            {
                ReflectionUtil.SetMemberValue(destinationMemberInfo, DestinationData, value);
            }
        }
    }
}
