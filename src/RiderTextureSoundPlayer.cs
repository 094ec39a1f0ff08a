/*
 * Contact sound player for the rider that halves the inherited volume speed and dead zone and adds
 * a crash sound on hard impacts.
 */
using Rebar.Util;
using UnityEngine;

public class RiderTextureSoundPlayer : ContactTextureSoundPlayer
{
	private const float CrashMagnitude = 10f;
	private const float MinTimeBetweenCrashSounds = 0.15f;

	private float lastCrashTime = 0.0f;

	protected override void Start()
	{
		base.Start();
		SpeedForMaxVolume *= 0.5f;
		DeadZone *= 0.5f;
	}

	void OnCollisionEnter2D(Collision2D collision)
	{
		// Uses the relative velocity along the first contact normal, and keeps crash sounds at
		// least 0.15 s apart.
		if (Mathf.Abs(Vector3.Dot(collision.relativeVelocity, collision.contacts[0].normal)) > CrashMagnitude && lastCrashTime + MinTimeBetweenCrashSounds < Time.time)
		{
            SoundManager.PlaySound(SoundEffect.GameplayRiderCrash1, 1.0f, false);
			lastCrashTime = Time.time;
		}
	}
}
