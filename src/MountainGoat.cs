using UnityEngine;

/// <summary>
/// A goat on the course. Riding into it pays RewardAmount coins (GameSceneController.GoatCollected);
/// a goat already collected at this location stays away.
/// </summary>
public class MountainGoat : OneTimeCollectible
{
	public const string MountainGoatCollectedNotification = "MountainGoatCollectedNotification";

	public int RewardAmount = 25;

	protected override string CollectedNotification
	{
		get { return MountainGoatCollectedNotification; }
	}

	protected override OneTimeCollectibleController controllerInstance
	{
		get { return MountainGoatController.Instance; }
	}

	protected override void Awake()
	{
		base.Awake();
		gameObject.SetActive(!Rebar.Util.BitSetUtil.IsBitSet(controllerInstance.collected, index));
	}

	protected override void Collected(bool alreadyWasCollected)
	{
		foreach(Collider2D collider in GetComponentsInChildren<Collider2D>())
			collider.enabled = false;
		Destroy(gameObject);
	}
}
