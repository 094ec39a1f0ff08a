/*
 * Turns snowmobile input, fuel, ground contact and game state into a layered engine sound each
 * frame. Update first moves a normalized engine speed toward the sled's actual speed, then picks
 * the next sound state from the current one. Each transition starts fading out the current sound
 * and puts a new ActiveEngineSoundState at the front of the list, which fades in. Older entries
 * keep fading in the list until they report Done; they are then removed and their AudioSources go
 * back to SoundManager. Controller must be assigned, because Update reads its state and snowmobile
 * every frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class EngineSoundController : MonoBehaviour
{
	public GameSceneController Controller;
	/// <summary>
	/// Index 0 is the current sound and later entries are older sounds still fading out. Start adds
	/// the first entry, and the cleanup loop in Update re-adds Idle if a removal empties the list,
	/// so ActiveSound has an entry once Start has run.
	/// </summary>
	private List<ActiveEngineSoundState> activeEngineSounds = new List<ActiveEngineSoundState>();

	/// <summary>
	/// Engine speed change per second while a pedal is held: from 0 and off the ground, holding
	/// forward alone reaches 0.5 after 0.5 s.
	/// </summary>
	private const float InputEngineChangeRate = 1.000f;

	/// <summary>
	/// Used as the Lerp factor dt / 0.25; at 60 fps that is about 0.067, so on the ground the gap
	/// to the sled's speed shrinks by about 6.7% each frame.
	/// </summary>
	private const float EngineSpeedConformTime = 0.250f;

	/// <summary>
	/// Bands on the absolute engine speed: under 0.275 is stuck and under 0.5 is struggling. The
	/// buffers move the switch points inside the loop states, so FullForwards drops to
	/// StruggleForwards only below 0.45, while StruggleForwards rises to FullForwards only above
	/// 0.55.
	/// </summary>
	private const float EngineStuckSpeed = 0.275f;
	private const float StuckTransitionBuffer = 0.010f;

	private const float EngineStruggleSpeed = 0.500f;
	private const float StruggleTransitionBuffer = 0.050f;

	private const float AlmostDoneTime = 0.133f; // time before sound ends to trigger next sound
	/// <summary>
	/// Length of every fade: volume moves by dt / 0.1 per frame, so a full fade in or out takes 0.1
	/// s. The constructor also adds it to the other clip's time when it syncs a new clip's start.
	/// </summary>
	private const float TransitionTime = 0.100f;

	/// <summary>
	/// Positive means forwards; Update clamps it to [-1, 1] every frame and is the only code that
	/// writes it.
	/// </summary>
	private float engineSpeed = 0;

	/// <summary>
	/// Forward and Backwards variants get the same clip in the constructor; the direction only
	/// decides which transitions follow.
	/// </summary>
	private enum EngineSoundState
	{
		NotStarted,
		Idle,
		AccelerateForward,
		AccelerateBackwards,
		DecelerateForward,
		DecelerateBackwards,
		StuckForwards,
		StuckBackwards,
		StruggleForwards,
		StruggleBackwards,
		FullForwards,
		FullBackwards,
		OutOfGas,
	}

	private ActiveEngineSoundState ActiveSound { get { return activeEngineSounds[0]; } }

	private void Start()
	{
		activeEngineSounds.Add(new ActiveEngineSoundState(EngineSoundState.NotStarted));
	}

	private void OnDestroy()
	{
		foreach (var state in activeEngineSounds)
		{
			state.Deactivate(false);
		}
	}

	/// <summary>
	/// Stuck implies Struggling because 0.275 is less than 0.5, so the ternaries below must test
	/// Stuck first.
	/// </summary>
	private bool Stuck { get { return engineSpeed < EngineStuckSpeed && engineSpeed > -EngineStuckSpeed; } }
	private bool Struggling { get { return engineSpeed < EngineStruggleSpeed && engineSpeed > -EngineStruggleSpeed; } }

	private void Update()
	{
		SnowmobileController snowmobile = Controller.SnowmobileController;

		bool accelInput = snowmobile.ForwardInput;
		bool decelInput = snowmobile.ReverseInput;
		bool onGround = snowmobile.TrackTouchingGround;
		bool outOfGas = snowmobile.FuelRemaining <= 0;
		float dt = Time.deltaTime;

		// Holding both pedals adds and subtracts the same amount, so engineSpeed is unchanged
		// before the ground pull.
		if (accelInput)
		{
			engineSpeed += dt * InputEngineChangeRate;
		}
		if (decelInput)
		{
			engineSpeed -= dt * InputEngineChangeRate;
		}

		// Off the ground, only the pedals move engineSpeed. On the ground the target is the sled's
		// share of its maximum speed: 6 out of 12 gives 0.5.
		if (onGround && snowmobile.SledMaxSpeed > 0)
		{
			float targetSpeed = snowmobile.SledHorizontalSpeed / snowmobile.SledMaxSpeed;
			engineSpeed = Mathf.Lerp(engineSpeed, targetSpeed, dt / EngineSpeedConformTime);
		}

		engineSpeed = Mathf.Clamp(engineSpeed, -1, 1);

		// Captured once, so the switch below branches on the state held at the start of this
		// frame, even when one of the transitions just above has run.
		var activeSound = ActiveSound;

		// NotStarted and OutOfGas count as not working, so each of the three overrides fires once.
		// After OutOfGas or NotStarted the working test fails, and the Crash branch excludes Idle.
		bool working = activeSound.State != EngineSoundState.OutOfGas && activeSound.State != EngineSoundState.NotStarted;
		if (outOfGas && working)
		{
			TransitionTo(EngineSoundState.OutOfGas);
		}
		else if (working && Controller.State == GameSceneController.GameState.Crash && activeSound.State != EngineSoundState.Idle)
		{
			TransitionTo(EngineSoundState.Idle);
		}
		else if (working && Controller.State == GameSceneController.GameState.GameOver)
		{
			TransitionTo(EngineSoundState.NotStarted);
		}

		// During Crash this block makes no state changes, so the Idle sound set above keeps
		// playing.
		if (Controller.State != GameSceneController.GameState.Crash)
		{
			switch (activeSound.State)
			{
				case EngineSoundState.NotStarted:
					// Leaves NotStarted only in Play with fuel left. TransitionFromStarting then
					// picks accelerate or idle from the current pedals.
					if (!outOfGas && Controller.State == GameSceneController.GameState.Play)
					{
						TransitionFromStarting();
					}
					break;
				case EngineSoundState.OutOfGas:
					if (!outOfGas)
					{
						TransitionFromStarting();
					}
					break;
				case EngineSoundState.Idle:
					if (accelInput)
					{
						TransitionTo(EngineSoundState.AccelerateForward);
					}
					else if (decelInput)
					{
						TransitionTo(EngineSoundState.AccelerateBackwards);
					}
					break;
				case EngineSoundState.AccelerateForward:
					if (!accelInput || decelInput)
					{
						// Passing activeSound starts the decel clip at the mirrored point of the
						// accel clip (see the constructor), so letting go halfway through
						// accelerating does not restart the decel clip from its top.
						TransitionTo(new ActiveEngineSoundState(EngineSoundState.DecelerateForward, activeSound));
					}
					else if (activeSound.AlmostDone)
					{
						// AlmostDone holds only for non-looping clips. This waits until less than
						// 0.133 s of the accel clip remains, then switches to the loop that
						// matches the engine speed.
						TransitionTo(Stuck ? EngineSoundState.StuckForwards : (Struggling ? EngineSoundState.StruggleForwards : EngineSoundState.FullForwards));
					}
					break;
				case EngineSoundState.AccelerateBackwards:
					if (accelInput || !decelInput)
					{
						TransitionTo(new ActiveEngineSoundState(EngineSoundState.DecelerateBackwards, activeSound));
					}
					else if (activeSound.AlmostDone)
					{
						TransitionTo(Stuck ? EngineSoundState.StuckBackwards : (Struggling ? EngineSoundState.StruggleBackwards : EngineSoundState.FullBackwards));
					}
					break;
				case EngineSoundState.DecelerateForward:
					if (accelInput)
					{
						TransitionTo(new ActiveEngineSoundState(EngineSoundState.AccelerateForward, activeSound));
					}
					else if (activeSound.AlmostDone)
					{
						// At the end of the decel clip, a held reverse pedal goes straight into
						// accelerating backwards without passing through Idle.
						TransitionTo(decelInput ? EngineSoundState.AccelerateBackwards : EngineSoundState.Idle);
					}
					break;
				case EngineSoundState.DecelerateBackwards:
					if (decelInput)
					{
						TransitionTo(new ActiveEngineSoundState(EngineSoundState.AccelerateBackwards, activeSound));
					}
					else if (activeSound.AlmostDone)
					{
						TransitionTo(accelInput ? EngineSoundState.AccelerateForward : EngineSoundState.Idle);
					}
					break;
				case EngineSoundState.StuckForwards:
					// In the Stuck, Struggle and Full loops, releasing the pedal goes to the
					// matching decelerate clip without syncing. Otherwise engineSpeed and the
					// buffers move between loops; for example, StuckForwards goes to
					// StruggleForwards above 0.285.
					if (!accelInput)
					{
						TransitionTo(EngineSoundState.DecelerateForward);
					}
					else if (engineSpeed > EngineStuckSpeed + StuckTransitionBuffer)
					{
						TransitionTo(EngineSoundState.StruggleForwards);
					}
					break;
				case EngineSoundState.StuckBackwards:
					if (!decelInput)
					{
						TransitionTo(EngineSoundState.DecelerateBackwards);
					}
					else if (engineSpeed < -EngineStuckSpeed - StuckTransitionBuffer)
					{
						TransitionTo(EngineSoundState.StruggleBackwards);
					}
					break;
				case EngineSoundState.StruggleForwards:
					if (!accelInput)
					{
						TransitionTo(EngineSoundState.DecelerateForward);
					}
					else if (engineSpeed > EngineStruggleSpeed + StruggleTransitionBuffer)
					{
						TransitionTo(EngineSoundState.FullForwards);
					}
					else if (engineSpeed < EngineStuckSpeed + StuckTransitionBuffer)
					{
						// StruggleForwards falls back to StuckForwards below 0.285, the same point
						// at which StuckForwards leaves.
						TransitionTo(EngineSoundState.StuckForwards);
					}
					break;
				case EngineSoundState.StruggleBackwards:
					if (!decelInput)
					{
						TransitionTo(EngineSoundState.DecelerateBackwards);
					}
					else if (engineSpeed < -EngineStruggleSpeed - StruggleTransitionBuffer)
					{
						TransitionTo(EngineSoundState.FullBackwards);
					}
					else if (engineSpeed > -EngineStuckSpeed - StuckTransitionBuffer)
					{
						TransitionTo(EngineSoundState.StuckBackwards);
					}
					break;
				case EngineSoundState.FullForwards:
					if (!accelInput)
					{
						TransitionTo(EngineSoundState.DecelerateForward);
					}
					else if (engineSpeed < EngineStruggleSpeed - StruggleTransitionBuffer)
					{
						TransitionTo(EngineSoundState.StruggleForwards);
					}
					break;
				case EngineSoundState.FullBackwards:
					if (!decelInput)
					{
						TransitionTo(EngineSoundState.DecelerateBackwards);
					}
					else if (engineSpeed > -EngineStruggleSpeed + StruggleTransitionBuffer)
					{
						TransitionTo(EngineSoundState.StruggleBackwards);
					}
					break;
			}
		}

		// Every entry, current or fading, advances its fade each frame. When a finished entry is
		// removed, index steps back so the entry that slides into its slot is not skipped.
		for (int index = 0; index < activeEngineSounds.Count; index++)
		{
			var state = activeEngineSounds[index];
			state.Update(dt);
			if (state.Done)
			{
				activeEngineSounds.RemoveAt(index);
				index--;
				if (activeEngineSounds.Count == 0)
				{
					Debug.LogError("No more engine sounds after removing finished sound from state " + state.State);
					// Keeps ActiveSound pointing at an entry after the list empties.
					activeEngineSounds.Add(new ActiveEngineSoundState(EngineSoundState.Idle));
				}
			}
		}
	}

	/// <summary>
	/// Forward input wins over reverse, and no input gives Idle.
	/// </summary>
	private void TransitionFromStarting()
	{
		if (Controller.SnowmobileController.ForwardInput)
		{
			TransitionTo(EngineSoundState.AccelerateForward);
		}
		else if (Controller.SnowmobileController.ReverseInput)
		{
			TransitionTo(EngineSoundState.AccelerateBackwards);
		}
		else
		{
			TransitionTo(EngineSoundState.Idle);
		}
	}

	private void TransitionTo(EngineSoundState state)
	{
		TransitionTo(new ActiveEngineSoundState(state));
	}

	private void TransitionTo(ActiveEngineSoundState state)
	{
		// The old front sound begins a 0.1 s fade out but stays in the list until Update sees it
		// Done. The new one starts at volume 0 and fades in.
		ActiveSound.Deactivate(true);
		activeEngineSounds.Insert(0, state);
	}

	/// <summary>
	/// One engine sound with its own fade state. For any state other than NotStarted, the
	/// constructor takes an AudioSource from SoundManager and starts playback at once.
	/// </summary>
	private class ActiveEngineSoundState
	{
		public EngineSoundState State { get; private set; }
		public bool Done { get; private set; }

		private float TimeInState = 0;
		private AudioSource source;
		private bool fadingIn;
		private bool fadingOut;

		private bool loop;

		private float volume;
		private float volumeScale;

		public ActiveEngineSoundState(EngineSoundState state, ActiveEngineSoundState otherAccelerationStateForSyncing = null)
		{
			State = state;
			volume = 0;
			fadingIn = true;
			SoundEffect? effect = null;
			// Only the accelerate, decelerate and out-of-gas clips play once, and the AlmostDone
			// checks depend on that.
			loop = true;
			switch (state)
			{
				case EngineSoundState.NotStarted:
					effect = null;
					break;
				case EngineSoundState.Idle:
					effect = SoundEffect.GameplaySledIdle;
					break;
				case EngineSoundState.AccelerateForward:
				case EngineSoundState.AccelerateBackwards:
					effect = SoundEffect.GameplaySledAccel;
					loop = false;
					break;
				case EngineSoundState.DecelerateForward:
				case EngineSoundState.DecelerateBackwards:
					effect = SoundEffect.GameplaySledDecel;
					loop = false;
					break;
				case EngineSoundState.StuckForwards:
				case EngineSoundState.StuckBackwards:
					effect = SoundEffect.GameplaySledStruggle;
					break;
				case EngineSoundState.StruggleForwards:
				case EngineSoundState.StruggleBackwards:
					effect = SoundEffect.GameplaySledLaboring;
					break;
				case EngineSoundState.FullForwards:
				case EngineSoundState.FullBackwards:
					effect = SoundEffect.GameplaySledFull;
					break;
				case EngineSoundState.OutOfGas:
					effect = SoundEffect.GameplaySledOutOfGas;
					loop = false;
					break;
			}

			if (effect.HasValue)
			{
				SoundOverrideManager.SoundEffectInfo soundInfo = SoundOverrideManager.GetSoundEffectInfo(effect.Value);
				source = SoundManager.GetAudioSource(SoundCategory.Engine);
				source.clip = SoundLoader.LoadSound(soundInfo);
				volumeScale = soundInfo.Volume;
				// Placeholder sounds still play, but at zero volume unless the configuration
				// allows them.
				if (soundInfo.Placeholder && !GameplayConfigurationConstants.Instance.PlayPlaceholderSounds)
				{
					volumeScale = 0.0f;
				}
				source.volume = volume * volumeScale;
				source.loop = loop;
				if (otherAccelerationStateForSyncing != null)
				{
					AudioSource otherSource = otherAccelerationStateForSyncing.source;
					// The start point mirrors the other clip's position, shifted by the fade time.
					// A 2 s clip at 0.5 s gives 1 - 0.6 / 2 = 0.7, so a 1.5 s clip starts at 1.05
					// s; positions past the end clamp to 0.
					float timeOffset = Mathf.Clamp01(1f - ((otherSource.time + TransitionTime) / otherSource.clip.length));
					source.time = timeOffset * source.clip.length;
				}
				source.Play();
			}
			else
			{
				// With no clip there is nothing to fade, so Update never touches source for this
				// entry.
				fadingIn = false;
			}
		}

		/// <summary>
		/// False for looping states and for NotStarted, which has no source.
		/// </summary>
		public bool AlmostDone { get { return !loop && source != null && source.clip.length - source.time < AlmostDoneTime; } }

		public void Update(float dt)
		{
			TimeInState += dt;
			if (fadingIn)
			{
				// Clamp01 makes volume land exactly on 1 or 0, so the equality checks do end the
				// fades.
				volume = Mathf.Clamp01(volume + (dt / TransitionTime));
				source.volume = volume * volumeScale;
				if (volume == 1)
				{
					fadingIn = false;
				}
			}
			if (fadingOut)
			{
				volume = Mathf.Clamp01(volume - (dt / TransitionTime));
				source.volume = volume * volumeScale;
				if (volume == 0)
				{
					fadingOut = false;
					// Done tells the Update loop to drop this entry; the source has already been
					// handed back to SoundManager here.
					Done = true;
					source.Stop();
					SoundManager.ReturnAudioSource(source);
				}
			}
		}

		/// <summary>
		/// True starts a fade out, and false stops the sound and returns the source at once, as
		/// OnDestroy does. Calls after Done do nothing.
		/// </summary>
		public void Deactivate(bool fadeOut)
		{
			if (!Done)
			{
				fadingIn = false;
				if (source != null)
				{
					if (fadeOut)
					{
						fadingOut = true;
					}
					else
					{
						Done = true;
						source.Stop();
						SoundManager.ReturnAudioSource(source);
					}
				}
			}
		}
	}
}
