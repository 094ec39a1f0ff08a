/*
 * Plays a random heavy-landing rider sound when a sudden change in chassis velocity is followed,
 * within a short window, by both the track and the ski touching ground.
 */
using UnityEngine;
using Rebar.Util;

public class RiderSoundController : MonoBehaviour
{
	public GameSceneController GameSceneController;
	private Vector2 lastVelocity;

	private const float HardLandingAcceleration = 600;
	private const float TimeAfterHardLandingToDetectGround = 0.1f;
	private const float TimeBetweenHardLandingSounds = 0.2f;
	private const float TimeBetweenBreakingThingsSound = 5.0f;

	private bool trackOnGround;
	private bool skiOnGround;
	private float checkLandingTime = 0;
	private float noHardLandingsTime = 0;
	private float timeSinceLastBreakSomethingNoise = 0;

	private void Start()
	{
	}

	private void Update()
	{
		SnowmobileController snowmobile = GameSceneController.SnowmobileController;
		Rigidbody2D chassisPhysics = snowmobile.ChassisPhysics;
		Vector2 velocity = chassisPhysics.velocity;
		float dt = Time.deltaTime;
		if (noHardLandingsTime <= 0 && dt > 0)
		{
			Vector2 dv = velocity - lastVelocity;
			float dvMag = dv.magnitude;
			// Change of velocity per second: at 60 fps, a jump of 12 units/s in one frame gives
			// 720, above the 600 threshold.
			float acceleration = dvMag / dt;

			if (acceleration > HardLandingAcceleration)
			{
				// Opens a 0.1 s window, plus this frame's dt, which is subtracted just below, and
				// forgets earlier contacts.
				checkLandingTime = TimeAfterHardLandingToDetectGround + dt;
				trackOnGround = skiOnGround = false;
			}

			if (checkLandingTime > 0)
			{
				checkLandingTime -= dt;
				// Contacts latch, so the track and the ski may touch on different frames within
				// the window.
				trackOnGround = trackOnGround || snowmobile.CurrentData.Track.TouchingGround;
				skiOnGround = skiOnGround || snowmobile.CurrentData.Ski.TouchingGround;
				if (trackOnGround && skiOnGround)
				{
					checkLandingTime = 0;
					SoundEffect effect = CollectionUtil.RandomElement<SoundEffect>(new SoundEffect[] { SoundEffect.GameplayRiderHeavyLanding1, SoundEffect.GameplayRiderHeavyLanding2, SoundEffect.GameplayRiderHeavyLanding3, SoundEffect.GameplayRiderHeavyLanding4 });
					RiderSoundManager.PlaySound(effect);
					// Blocks detection for 0.2 s; the else branch counts this down, and it also
					// runs on frames where dt is 0.
					noHardLandingsTime = TimeBetweenHardLandingSounds;
				}
			}
		}
		else
		{
			noHardLandingsTime -= dt;
		}

		// Stored every frame, blocked or not, so the next check compares only a single frame's
		// change.
		lastVelocity = velocity;
		timeSinceLastBreakSomethingNoise += dt;
	}
}
