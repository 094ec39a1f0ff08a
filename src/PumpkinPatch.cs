/*
 * Pumpkin-patch triggers that splatter particles and play sounds while the sled or rider passes
 * through. The sled and rider contact counts are static and shared by every patch, so overlapping
 * patches keep emission on until the last one is left. Particle objects are loaded from a prefab
 * on first contact and parented to the chassis or rider. Hit sounds are rate-limited through
 * shared static timing, with the required gap shrinking with each suppressed touch.
 */
using UnityEngine;
using Rebar.Util;

public class PumpkinPatch : MonoBehaviour {
	#region Constants
	/// <summary>
	/// Base gap in seconds required between two pumpkin hit sounds.
	/// </summary>
	const float MaxTimeBetweenPumpkinSounds = 1.25f;
	/// <summary>
	/// Each suppressed touch shortens the required gap by this much, so after 125 suppressed
	/// touches (1.25 / 0.01) the gap reaches zero.
	/// </summary>
	const float PumpkinSoundDelayReductionPerTouch = 0.01f;

	#endregion

	#region Editor Assigned
	public Decoration DecorationRoot;
	public Rigidbody2D Body;
	#endregion

	
	#region private fields
	/// <summary>
	/// One of these is picked at random each time a hit sound plays.
	/// </summary>
	readonly SoundEffect[] PumpkinSoundEffects = new SoundEffect[] { 
		SoundEffect.GameplayPumpkinHit1,
		SoundEffect.GameplayPumpkinHit2,
		SoundEffect.GameplayPumpkinHit3,
		SoundEffect.GameplayPumpkinHit4,
	};

	static float birthrate;
	
	/// <summary>
	/// How many patch triggers the sled and the rider currently overlap, summed over all patches.
	/// </summary>
	static int sledTriggerCount;
	static int riderTriggerCount;
	
	static GameObject sledParticles;
	static ContactTextureSoundPlayer SledSounds;

	static GameObject riderParticles;
	static ContactTextureSoundPlayer RiderSounds;
	#endregion
	
	#region private functions
	/// <summary>
	/// EmissionModule is a struct view onto the system, so setting enabled on the local copy still
	/// changes the particle system.
	/// </summary>
	static void SetEmissionEnabled(ParticleSystem system, bool enabled) {
		ParticleSystem.EmissionModule emission = system.emission;
		emission.enabled = enabled;
	}
	
	static int SledTriggerCount {
		get { return sledTriggerCount; }
		// Emission changes only when the count crosses zero. While sledParticles is null, the
		// value is just stored.
		set {
			if(sledParticles != null){
				bool wasSledTriggered = sledTriggerCount > 0;
				bool isSledTriggered = value > 0;
				if( wasSledTriggered && !isSledTriggered ) {
					foreach (var child in sledParticles.GetComponentsInChildren<ParticleSystem>() )
					{
						SetEmissionEnabled(child,false);
					}
				} else if( isSledTriggered && !wasSledTriggered ) {
					foreach (var child in sledParticles.GetComponentsInChildren<ParticleSystem>() )
					{
						SetEmissionEnabled(child,true);
					}
				}
			}
			sledTriggerCount = value;
		}
	}
	
	static int RiderTriggerCount {
		get { return riderTriggerCount;}
		set {
			if(riderParticles != null){
				bool wasRiderTriggered = riderTriggerCount > 0;
				bool isRiderTriggered = value > 0;
				if( wasRiderTriggered && !isRiderTriggered ) {
					foreach (var child in riderParticles.GetComponentsInChildren<ParticleSystem>() )
					{
						SetEmissionEnabled(child,false);
					}
				} else if( isRiderTriggered && !wasRiderTriggered ) {
					foreach (var child in riderParticles.GetComponentsInChildren<ParticleSystem>() )
					{
						SetEmissionEnabled(child,true);
					}
				}
			}
			riderTriggerCount = value;
		}
	}
	
	public static void MakeSledParticles(Transform root){
		// sledParticles is assigned only inside this callback, so it stays null until the callback
		// runs.
		PrefabLoader.Load("PumpkinSplatter", new PrefabLoader.LoadCallback<GameObject>((newGameObject)=>{
			sledParticles = Instantiate(newGameObject);
			sledParticles.transform.parent = root;
			sledParticles.transform.localPosition = Vector3.zero;
			foreach (var child in sledParticles.GetComponentsInChildren<ParticleSystem>() )
			{
				// ensure system is stopped, to allow it to emit
				SetEmissionEnabled(child,false);
				child.Simulate(0.005f);//small amount of simulation to start the lifetime loss to prevent inital burst
				child.Play();
			}
			SledTriggerCount = 0;//start off toggling the system and activating it
		}), false);
	}

	/// <summary>
	/// Loads the sled particles onto the current chassis and caches that chassis's contact sound
	/// player.
	/// </summary>
	void SetupSled() {
		GameObject chasis = DecorationRoot.Controller.SnowmobileController.CurrentData.Chasis;
		MakeSledParticles(chasis.transform);
		
		SledSounds = chasis.GetComponent<ContactTextureSoundPlayer>();
	}
	
	public static void MakeRiderParticles(Transform root){
		PrefabLoader.Load("PumpkinSplatter", new PrefabLoader.LoadCallback<GameObject>((newGameObject)=>{
			riderParticles = Instantiate(newGameObject);
			riderParticles.transform.parent = root;
			riderParticles.transform.localPosition = Vector3.zero;
			foreach (var child in riderParticles.GetComponentsInChildren<ParticleSystem>() )
			{
				// ensure system is stopped, to allow it to emit
				SetEmissionEnabled(child,false);
				child.Simulate(0.005f);//small amount of simulation to start the lifetime loss to prevent inital burst
				child.Play();
			}
			RiderTriggerCount = 0;//start off toggling the system and activating it
		}), false);
	}
	
	void SetupRider() {
		GameObject rider = DecorationRoot.Controller.SnowmobileController.CurrentData.Rider;
		// Particles are created once, but SetupRider runs again on each contact while RiderSounds
		// is still null.
		if(riderParticles == null){
			MakeRiderParticles(rider.transform);
		}
		RiderSounds = rider.GetComponent<ContactTextureSoundPlayer>();
		if(RiderSounds) {
			// Brings a newly found sound player up to the contacts already counted.
			RiderSounds.CountContact("pumpkinPatch", RiderTriggerCount);
		}
	}

	#endregion

	#region public properties 
	/// <summary>
	/// True while the sled is inside at least one patch.
	/// </summary>
	public static bool SledInPatch {
		get { return SledTriggerCount>0; }
	}
	#endregion

	#region public methods 
	/// <summary>
	/// References are dropped without destroying the objects; with them null, resetting the counts
	/// toggles no emission.
	/// </summary>
	public static void Reset(){
		sledParticles = null;
		riderParticles = null;
		SledTriggerCount = 0;
		RiderTriggerCount = 0;				
	}
	#endregion
	
	#region behaviors 
	private void OnTriggerEnter2D(Collider2D collider){
		bool isHit = false;
		//decoration also has same test performed, so leveraging their instiatons and results
		Decoration.ObjectType gameobjectType = DecorationRoot.GetObjectType(collider.gameObject);
		switch(gameobjectType){
			case Decoration.ObjectType.Sled:
			isHit = true;
			// Setup runs on first contact, and again while the particles are still null.
			if(sledParticles == null){
				SetupSled();
			}
			++SledTriggerCount;
			SledSounds.CountContact("pumpkinPatch",1);
			break;
			
			case Decoration.ObjectType.Rider:
			isHit = true;
			if(RiderSounds == null){
				SetupRider();
			}
			++RiderTriggerCount;
			if(RiderSounds){
				RiderSounds.CountContact("pumpkinPatch",1);
			}
			break;
		}
		if(isHit) {
			float currentTime = Time.time;
			//if this pumpkin touch is outside of the spam check target, play the sound
			if(currentTime > LastPumpkinSoundTime + MaxTimeBetweenPumpkinSounds - (PumpkinSoundDelayReductionPerTouch * PumpkinsTouchedSinceLastPumpkinSound)) {
				LastPumpkinSoundTime = currentTime;
				PumpkinsTouchedSinceLastPumpkinSound = 0;
				SoundManager.PlaySound(PumpkinSoundEffects.RandomElement());
			} else { //else the touch is too rapid
				++PumpkinsTouchedSinceLastPumpkinSound;
			}
		}
	}
	
	private void OnTriggerExit2D(Collider2D collider){
		Decoration.ObjectType gameobjectType = DecorationRoot.GetObjectType(collider.gameObject);
		switch(gameobjectType){
			case Decoration.ObjectType.Sled:
			// Exit runs setup too, so counts and sound contacts receive the matching decrement.
			if(sledParticles == null){
				SetupSled();
			}
			--SledTriggerCount;
			SledSounds.CountContact("pumpkinPatch",-1);
			break;
			
			case Decoration.ObjectType.Rider:
			if(RiderSounds == null){
				SetupRider();
			}
			--RiderTriggerCount;
			if(RiderSounds){
				RiderSounds.CountContact("pumpkinPatch",-1);
			}
			break;
		}
	}
	#endregion

	#region Pumpkin Touch Spam Handling
	/// <summary>
	/// Starting at 0, any touch within the first 1.25 s of Time.time counts as too rapid.
	/// </summary>
	static float LastPumpkinSoundTime = 0f;
	static int PumpkinsTouchedSinceLastPumpkinSound = 0;
	#endregion
}
