/*
 * Copies chosen axes of a target's position each frame. A Mask component of 1 follows the target
 * and 0 keeps this object's own value. With (1,0,0) only x tracks.
 */
using UnityEngine;

public class SimpleFollowObject : MonoBehaviour
{
	public Transform	Followed;
	public Vector3	Mask = Vector3.one;

	private Vector3	antiMask;
	
	void	Awake()
	{
		if (Followed == null)
		{
			// Without a target LateUpdate would fail, so the component turns itself off.
			enabled = false;
		}

		antiMask = Vector3.one - Mask;
	}

	void OnEnable ()
	{
		// Recomputed here so a Mask changed while disabled takes effect when the component is
		// enabled again.
		antiMask = Vector3.one - Mask;
	}

	/// <summary>
	/// Runs in LateUpdate so it reads the target after that frame's movement.
	/// </summary>
	void	LateUpdate ()
	{
		Vector3 followedPosition = Followed.position;
		Vector3 myPosition = transform.position;

		followedPosition.Scale(Mask);
		myPosition.Scale(antiMask);

		transform.position = followedPosition + myPosition;
	}
}
