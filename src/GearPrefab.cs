/*
 * Holds one gear set's art by body part: sprites for the helmet, torso, butt, arm and leg
 * segments, and flair GameObjects for the head, torso, hands, hip and feet. It has no behavior of
 * its own.
 */
using UnityEngine;

public class GearPrefab : MonoBehaviour
{
    public Sprite Helmet;
    public GameObject HeadFlair;
    public Sprite Torso;
    public Sprite LeftUpperArm;
    public Sprite LeftLowerArm;
    public Sprite RightUpperArm;
    public Sprite RightLowerArm;
    public GameObject TorsoFlair;
    public GameObject LeftHandFlair;
    public GameObject RightHandFlair;
    public Sprite Butt;
    public Sprite LeftUpperLeg;
    public Sprite LeftLowerLeg;
    public Sprite RightUpperLeg;
    public Sprite RightLowerLeg;
    public GameObject HipFlair;
    public GameObject LeftFootFlair;
    public GameObject RightFootFlair;
}
