using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Config;
using Rebar.Util;

/// <summary>
/// Drives the player's sled. RefreshSled builds the chosen sled with its gear, skin and upgraded
/// stats under this object. During play, forward input drives the track along the ground while
/// there is gas, and spins the sled in the air; full turns in the air are flips, and a swipe
/// there holds a trick, for the TrickRider, paid on landing. Gas burns while throttling and
/// idling; gas tanks refill it and boosters speed the sled up. Landing upside down or entering a
/// dead zone crashes the sled; an empty tank stops it. Either way the scene controller is told
/// (Crashed / RanOutOfGas, SledStopping, then GameOver).
/// </summary>
public class SnowmobileController : MonoBehaviour
{
	// Below this horizontal speed an empty sled counts as stopped.
	const float StoppedSpeed = 0.5f;
	// Seconds from a crash, or from stopping out of gas, to game over.
	const float GameOverDelay = 1.5f;
	// A chassis tilted past this many degrees on the ground has landed on its roof.
	const float CrashAngle = 110f;

	public SaveGame SaveGame;
	public GameSceneController GameController;

	// The screen's hold buttons: gas (forward) and brake (reverse).
	public HoldButton ForwardButton;
	public HoldButton ReverseButton;
	public bool ForwardInput;
	public bool ReverseInput;

	public SnowmobileData CurrentData { get; private set; }
	public Trickster TrickRider { get; private set; }
	public float FuelRemaining { get; private set; }
	public float FuelCapacity { get { return fuelCapacity; } }

	float acceleration, maxSpeed, torque, maxSpin, treadSize, angleFactor, fuelCapacity;
	bool stopping;
	bool inAir;
	float airRotation;
	float lastRotation;
	float airTime;

	public Rigidbody2D ChassisPhysics
	{
		get { return CurrentData.Chasis.GetComponent<Rigidbody2D>(); }
	}

	public bool TrackTouchingGround
	{
		get { return CurrentData != null && CurrentData.Track != null && CurrentData.Track.TouchingGround; }
	}

	bool SkiTouchingGround
	{
		get { return CurrentData != null && CurrentData.Ski != null && CurrentData.Ski.TouchingGround; }
	}

	public float SledMaxSpeed
	{
		get { return maxSpeed; }
	}

	public float SledHorizontalSpeed
	{
		get { return CurrentData != null ? ChassisPhysics.velocity.x : 0; }
	}

	void Start()
	{
		NotificationCenter.DefaultCenter.AddObserver(GasTankCollected, GasTank.CollectedNotification);
		NotificationCenter.DefaultCenter.AddObserver(BoostCollected, Booster.BoostNotification);
		NotificationCenter.DefaultCenter.AddObserver(EnteredDeadZone, DeadZone.EnteredDeadZoneNotification);
		NotificationCenter.DefaultCenter.AddObserver(GearChanged, "GearChangedNotification");
		NotificationCenter.DefaultCenter.AddObserver(SwipeStarted, ContinuousSwipe.SwipeStartNotification);
		NotificationCenter.DefaultCenter.AddObserver(SwipeEnded, ContinuousSwipe.SwipeEndNotification);
	}

	void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	/// <summary>
	/// Replaces the sled with the one the save has chosen, with its gear, skin, upgraded stats
	/// and a full tank.
	/// </summary>
	public void RefreshSled()
	{
		Sled sled = (Sled)Catalog.Instance.Inventory.Get(SaveGame.PreferencesData.CurrentSled);
		SoundOverrideManager.SledOverrides = sled.Sounds;
		if(CurrentData != null)
			Destroy(CurrentData.gameObject);

		PrefabLoader.Load<GameObject>(sled.GameResources, prefab =>
		{
			GameObject sledObject = (GameObject)Instantiate(prefab);
			sledObject.transform.parent = transform;
			sledObject.transform.localPosition = Vector3.zero;
			CurrentData = sledObject.GetComponent<SnowmobileData>();
			CurrentData.GearController.UpdateGear(SaveGame);

			SledSkin skin = Catalog.Instance.Inventory.Get(SaveGame.Prefs.SelectedSledSkin) as SledSkin;
			if(skin != null)
			{
				PrefabLoader.Load<GameObject>(skin.GameResources, skinPrefab =>
				{
					if(skinPrefab != null)
						CurrentData.ApplySkin(skinPrefab.GetComponent<SledSkinPrefab>());
				});
			}

			TrickRider = CurrentData.Rider.GetComponent<Trickster>() ?? CurrentData.Rider.AddComponent<Trickster>();
			TrickRider.SaveGame = SaveGame;
			if(GameController.CameraController != null)
				GameController.CameraController.Followed = CurrentData.Chasis.transform;
		});

		sled.GetStats(SaveGame, out acceleration, out maxSpeed, out torque, out maxSpin, out treadSize, out angleFactor, out fuelCapacity);
		FuelRemaining = fuelCapacity;
		stopping = false;
	}

	/// <summary>
	/// Halts the sled where it is; it takes no more input.
	/// </summary>
	public void StopSled()
	{
		stopping = true;
		ForwardInput = ReverseInput = false;
		if(CurrentData != null)
		{
			Rigidbody2D body = ChassisPhysics;
			body.velocity = Vector2.zero;
			body.angularVelocity = 0;
		}
	}

	/// <summary>
	/// Fills the tank. A sled stopped for lack of gas drives on.
	/// </summary>
	public void ActuallyRefillTank()
	{
		FuelRemaining = fuelCapacity;
		if(GameController.State == GameSceneController.GameState.OutOfGas)
		{
			StopAllCoroutines();
			stopping = false;
			GameController.RestartSled();
		}
	}

	void GasTankCollected(Notification note)
	{
		SaveGame.Stats.IncrementFuelCans(1);
		FuelRemaining = fuelCapacity;
	}

	void BoostCollected(Notification note)
	{
		float scale = note.UserInfo.Get(Booster.BoostAmountKey, 1f);
		ChassisPhysics.velocity *= scale;
	}

	void EnteredDeadZone(Notification note)
	{
		AnalyticsEvents.GameOverReasons reason;
		switch(((DeadZone)note.Sender).ZoneType)
		{
		case DeadZone.DeathType.Wet:
			SaveGame.Stats.IncrementWaterDeaths(1);
			reason = AnalyticsEvents.GameOverReasons.Water;
			break;
		case DeadZone.DeathType.Fiery:
			SaveGame.Stats.IncrementLavaDeaths(1);
			reason = AnalyticsEvents.GameOverReasons.Lava;
			break;
		default:
			SaveGame.Stats.IncrementPitFalls(1);
			reason = AnalyticsEvents.GameOverReasons.Pit;
			break;
		}
		Crash(reason);
	}

	void GearChanged(Notification note)
	{
		if(CurrentData != null)
			CurrentData.GearController.UpdateGear(SaveGame);
	}

	// A swipe in the air starts the rider's held trick; the finger lifting finishes it.
	void SwipeStarted(Notification note)
	{
		if(inAir && !stopping)
			TrickRider.StartTrick();
	}

	void SwipeEnded(Notification note)
	{
		if(TrickRider != null)
			TrickRider.TrickFinished();
	}

	/// <summary>
	/// Ends the run by a crash: once, and only during play.
	/// </summary>
	public void Crash(AnalyticsEvents.GameOverReasons reason = AnalyticsEvents.GameOverReasons.Crashed)
	{
		if(GameController.State != GameSceneController.GameState.Play || stopping)
			return;
		stopping = true;
		ForwardInput = ReverseInput = false;
		if(TrickRider != null)
			TrickRider.Crashed();
		GameController.Crashed();
		GameController.SledStopping();
		ChassisPhysics.angularVelocity = Mathf.Clamp(GameplayConfigurationConstants.Instance.SledCrashTorque * Time.fixedDeltaTime, -GameplayConfigurationConstants.Instance.SledCrashMaxSpin, GameplayConfigurationConstants.Instance.SledCrashMaxSpin);
		StartCoroutine(GameOverLater(reason));
	}

	IEnumerator GameOverLater(AnalyticsEvents.GameOverReasons reason)
	{
		yield return new WaitForSeconds(GameOverDelay);
		GameController.GameOver(reason);
	}

	void Update()
	{
		if(ForwardButton != null)
			ForwardInput = ForwardButton.IsDown;
		if(ReverseButton != null)
			ReverseInput = ReverseButton.IsDown;
	}

	void FixedUpdate()
	{
		if(CurrentData == null || GameController.State != GameSceneController.GameState.Play || stopping)
			return;

		GameplayConfigurationConstants constants = GameplayConfigurationConstants.Instance;
		float dt = Time.fixedDeltaTime;
		bool forward = constants.ReversedControls ? ReverseInput : ForwardInput;
		bool reverse = constants.ReversedControls ? ForwardInput : ReverseInput;
		Rigidbody2D body = ChassisPhysics;
		bool onGround = TrackTouchingGround || SkiTouchingGround;

		// Gas
		bool throttling = (forward || reverse) && FuelRemaining > 0;
		FuelRemaining = Mathf.Max(0, FuelRemaining - dt * (throttling ? constants.SledGasUsageWhileThrottling : constants.SledGasUsageWhileIdling));

		if(onGround)
		{
			Vector2 normal = TrackTouchingGround ? CurrentData.Track.GroundNormal : CurrentData.Ski.GroundNormal;
			// On its track and ski, the sled lies along the ground line between them (the way up
			// whichever way the sled faces), as the engine's contacts would settle it.
			if(TrackTouchingGround && SkiTouchingGround)
			{
				Vector2 line = CurrentData.Ski.GroundPoint - CurrentData.Track.GroundPoint;
				normal = new Vector2(-line.y, line.x).normalized * Mathf.Sign(line.x);
			}
			Vector2 along = new Vector2(normal.y, -normal.x);
			if(throttling && TrackTouchingGround)
			{
				float direction = forward ? 1 : -1;
				if(body.velocity.x * direction < maxSpeed)
					body.AddForce(along * direction * acceleration * body.mass);
			}
			// The chassis settles to the slope by its traction.
			float slope = Mathf.Atan2(normal.y, normal.x) * Mathf.Rad2Deg - 90;
			float tilt = Mathf.DeltaAngle(slope, body.rotation);
			// A landing past the crash angle is a crash, not a landing: its tricks are lost.
			if(Mathf.Abs(tilt) > CrashAngle)
			{
				Crash();
				return;
			}
			Land(body);
			body.angularVelocity = -tilt * angleFactor;
		}
		else
		{
			if(!inAir)
			{
				inAir = true;
				airRotation = 0;
				airTime = 0;
				lastRotation = body.rotation;
			}
			airTime += dt;
			// Input spins the sled back (a backflip) or forward.
			float spin = forward ? 1 : reverse ? -1 : 0;
			if(constants.SpinInvertAir)
				spin = -spin;
			if(spin != 0)
				body.angularVelocity = Mathf.Clamp(body.angularVelocity + spin * torque * dt, -maxSpin, maxSpin);
			airRotation += Mathf.DeltaAngle(lastRotation, body.rotation);
			lastRotation = body.rotation;
			if(Mathf.Abs(airRotation) >= 360)
			{
				airRotation -= Mathf.Sign(airRotation) * 360;
				TrickRider.Flipped();
			}
		}

		if(FuelRemaining <= 0 && Mathf.Abs(body.velocity.x) < StoppedSpeed && onGround)
		{
			// At rest on the ground it moves no more, as it waits for a refill or game over.
			StopSled();
			GameController.RanOutOfGas();
			GameController.SledStopping();
			StartCoroutine(GameOverLater(AnalyticsEvents.GameOverReasons.OutOfGas));
		}
	}

	void Land(Rigidbody2D body)
	{
		if(!inAir)
			return;
		inAir = false;
		SaveGame.Stats.IncrementHangtime(airTime);
		// A trick still held at touchdown ends there. As with a crash, only a jump with tricks lands
		// them: a bump after a flip leaves its total to be paid.
		TrickRider.TrickFinished();
		if(TrickRider.TrickCount > 0)
			TrickRider.Landed();
	}
}
