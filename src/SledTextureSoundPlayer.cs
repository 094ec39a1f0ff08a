/*
 * Contact-texture sound player for the sled that also holds a SnowmobileData reference.
 */
using UnityEngine;

public class SledTextureSoundPlayer : ContactTextureSoundPlayer
{
	public SnowmobileData Snowmobile;
}
