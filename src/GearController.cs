/*
 * Dresses the rider in the gear currently chosen in the save game. UpdateGear looks the gear up in
 * the catalog, installs its sound overrides, and copies every body-part sprite from the gear's
 * prefab component onto the matching renderer. Each flair effect then goes through SpawnFX, which
 * keeps at most one spawned effect per anchor object in existingFX. That lets a later UpdateGear
 * call swap the effects without leaving old ones behind.
 */
using UnityEngine;
using System.Collections.Generic;
using Rebar;
using Rebar.Util;

public class GearController : MonoBehaviour
{
	public SpriteRenderer	Head;
	public SpriteRenderer	Torso;
	public SpriteRenderer	RightUpperArm;
	public SpriteRenderer	RightLowerArm;
	public SpriteRenderer	LeftUpperArm;
	public SpriteRenderer	LeftLowerArm;
	public SpriteRenderer	Butt;
	public SpriteRenderer	RightUpperLeg;
	public SpriteRenderer	RightLowerLeg;
	public SpriteRenderer	LeftUpperLeg;
	public SpriteRenderer	LeftLowerLeg;
	public GameObject		HeadFX;
	public GameObject		TorsoFX;
	public GameObject		ButtFX;
	public GameObject		RightHandFX;
	public GameObject		LeftHandFX;
	public GameObject		RightFootFX;
	public GameObject		LeftFootFX;

	public Gear				SelectedGear;
	private List<GameObject>	CurrentFX;

	public Dictionary<GameObject,GameObject>	existingFX = new Dictionary<GameObject, GameObject>();

	public void UpdateGear(SaveGame saveGame)
	{
		string gearId = saveGame.Prefs.CurrentGear;
		SelectedGear = (Gear)Catalog.Instance.Inventory.Get(gearId);
		// Gear sounds are replaced on every call, including when the player switches to other
		// gear.
		SoundOverrideManager.GearOverrides = SelectedGear.Sounds;
		GearPrefab resources = SelectedGear.GameResources.GetPrefabComponent<GearPrefab>();
		
		Head.sprite = resources.Helmet;
		Torso.sprite = resources.Torso;

		RightUpperArm.sprite = resources.RightUpperArm;
		RightLowerArm.sprite = resources.RightLowerArm;
		LeftUpperArm.sprite = resources.LeftUpperArm;
		LeftLowerArm.sprite = resources.LeftLowerArm;

		Butt.sprite = resources.Butt;

		RightUpperLeg.sprite = resources.RightUpperLeg;
		RightLowerLeg.sprite = resources.RightLowerLeg;
		LeftUpperLeg.sprite = resources.LeftUpperLeg;
		LeftLowerLeg.sprite = resources.LeftLowerLeg;

		SpawnFX(resources.HeadFlair, HeadFX);
		SpawnFX(resources.TorsoFlair, TorsoFX);
		SpawnFX(resources.HipFlair, ButtFX);

		SpawnFX(resources.RightHandFlair, RightHandFX);
		SpawnFX(resources.LeftHandFlair, LeftHandFX);
		SpawnFX(resources.RightFootFlair, RightFootFX);
		SpawnFX(resources.LeftFootFlair, LeftFootFX);
	}

	void SpawnFX(GameObject newFX, GameObject parent)
	{
		GameObject currentFX = null;
		// Looks up the effect spawned at this anchor by an earlier call, if there is one.
		existingFX.TryGetValue(parent, out currentFX);
		// Unity's boolean test is false for destroyed objects, so an anchor whose effect was
		// removed earlier is skipped.
		if(currentFX)
		{
			Destroy(currentFX);
		}
		// When the new gear has no flair here, the anchor is left empty after the old effect is
		// destroyed.
		if(newFX)
		{
			GameObject fxPrefab = Instantiate<GameObject>(newFX);
			fxPrefab.transform.parent = parent.transform;
			// Zeroing the local transform puts the effect exactly on the anchor, whatever
			// transform the prefab had.
			fxPrefab.transform.localPosition = Vector3.zero;
			fxPrefab.transform.localRotation = Quaternion.identity;
			fxPrefab.transform.localScale = Vector3.one;

			existingFX[parent] = fxPrefab;
		}
	}
}
