/*
 * Holds one outfit's part sprites, an optional effect with its parent name, a rent amount and
 * ownership flags, with no behaviour.
 */
using UnityEngine;

using Rebar.Util;

public class GearResources : MonoBehaviour
{
	public Sprite Helmet;
	public Sprite Torso;
	public Sprite UpperArm;
	public Sprite LowerArm;
	public Sprite Butt;
	public Sprite UpperLeg;
	public Sprite LowerLeg;
	public GameObject SpecialEffects;
	public string SpecialEffectsParent;
	public int RentAmount;

	public bool HeadOwned;
	public bool LegsOwned;
	public bool TorsoOwned;
}
