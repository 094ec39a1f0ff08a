/*
 * Builds a gameplay tuning screen whose controls write straight into the shared gameplay
 * configuration and into live scene objects. It covers sled gas use, gravity, hop force and
 * offset, currency grants, the level seed and a teleport. The seed controls set both the level and
 * the configuration override, and Apply Seed reloads the level. Teleport hides the snowmobile and
 * moves it along x. A coroutine then searches for ground over up to 1000 frames before showing the
 * snowmobile again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rebar;
using Rebar.Util;
using Rebar.Util.DesignConsole;
using UnityEngine;

public class DesignConsoleGameplayScreen : DesignConsoleScreen
{
	/// <summary>
	/// The level is cached after a scene search and looked up again by the ObleViaLevel property
	/// when the cache is empty or destroyed.
	/// </summary>
	private ObleViaLevel foundLevel;

	private float teleportDestination = 1000f;

	public DesignConsoleGameplayScreen() : base( "Gameplay" )
	{
		AddSlider( "Gas usage while accel.", 0f, 1f, GameplayConfigurationConstants.Instance.SledGasUsageWhileThrottling, f => GameplayConfigurationConstants.Instance.SledGasUsageWhileThrottling = f );
		AddSlider( "Gas usage while idle", 0f, 1f, GameplayConfigurationConstants.Instance.SledGasUsageWhileIdling, f => GameplayConfigurationConstants.Instance.SledGasUsageWhileIdling = f );
		// The slider shows gravity as a positive magnitude, and SetGravity negates it back.
		AddSlider( "Gravity", 5f, 25f, -GameplayConfigurationConstants.Instance.Gravity, SetGravity );
		// On bad input, TryParse writes 0 into amountToGive.
		AddTextField( "Amount to give", "10", s => int.TryParse( s, out amountToGive ) );

		AddButton( "Give me currency in game!", GetInGameCurrency );
		AddButton( "Give me currency in UI!", GetInUICurrency );

		AddSlider( "Hop Force", 0f, 100f, f => f( ref GameplayConfigurationConstants.Instance.HopForce ) );
		// A new SerializableVector2 is built with the other component kept, since each slider
		// changes only one axis.
		AddSlider( "Hop X Offset", -5f, 5f, GameplayConfigurationConstants.Instance.HopOffset.x, f => GameplayConfigurationConstants.Instance.HopOffset = new SerializableVector2( f, GameplayConfigurationConstants.Instance.HopOffset.y ) );
		AddSlider( "Hop Y Offset", -2f, 2f, GameplayConfigurationConstants.Instance.HopOffset.y, f => GameplayConfigurationConstants.Instance.HopOffset = new SerializableVector2( GameplayConfigurationConstants.Instance.HopOffset.x, f ) );

		AddTextField( "Location Seed", () => ObleViaLevel.RandomSeed.ToString(), s =>
		{
			ObleViaLevel level = this.ObleViaLevel;

			int newSeed;
			// Unity's bool conversion makes this false when the level is missing or destroyed.
			if ( level && int.TryParse( s, out newSeed ) )
			{
				level.RandomSeed = newSeed;

				// Have to update the singleton because the game gets the random seed from it, not the ObleViaLevel
				GameplayConfigurationConstants.Instance.OverrideSeed = true;
				GameplayConfigurationConstants.Instance.OverrideSeedValue = newSeed;
			}
		} );

		AddButton( "Pick Random Seed", () =>
		{
			// Random.Range with ints excludes its upper bound, so int.MaxValue itself is never
			// picked.
			GameplayConfigurationConstants.Instance.OverrideSeedValue = ObleViaLevel.RandomSeed = UnityEngine.Random.Range( int.MinValue, int.MaxValue );
			GameplayConfigurationConstants.Instance.OverrideSeed = true;
		} );

		AddButton( "Apply Seed", (param) =>
		{
			GameSceneController game = (GameSceneController) UnityEngine.Object.FindObjectOfType( typeof(GameSceneController) );
			game.ReloadLevel( false );
			param.Displayer.CloseConsole();

			GameplayConfigurationConstants.Instance.OverrideSeed = true;
		}	);
		AddToggle( "Always use seed above", () => GameplayConfigurationConstants.Instance.OverrideSeed, b => GameplayConfigurationConstants.Instance.OverrideSeed = b );

		// A non-numeric entry sets teleportDestination to 0 through TryParse.
		AddTextField( "Teleport Destination", "1000", s => float.TryParse( s, out teleportDestination ) );
		AddGroup
		(
			() => teleportDestination > 9000,
			new DesignConsoleTextControl("<color=red>Teleporting great distances may take a while.</color>")
		);
		AddButton( () => "Teleport me to " + teleportDestination + "m!", Teleport );
	}

	private void GetInGameCurrency( DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		UIController.AwardCurrencyDuringGameplay( amountToGive );
	}

	private void GetInUICurrency( DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		UIController uiController = (UIController) UnityEngine.Object.FindObjectOfType( typeof( UIController ) );
		UnityEngine.Vector2 pos = UnityEngine.Vector2.zero;

		if (uiController != null)
		{
			// GetWorldCorners fills four corners starting at bottom-left, so corners 0 and 2 are
			// opposite and bound a random award point inside the submenu. Without a UIController,
			// the point stays at zero.
			Vector3[] corners = new Vector3[4];
			uiController.SubmenuRoot.GetWorldCorners( corners );
			pos.x = UnityEngine.Random.Range( corners[0].x, corners[2].x );
			pos.y = UnityEngine.Random.Range( corners[0].y, corners[2].y );
		}

		UIController.AwardCurrencyDuringUI( amountToGive, pos );
	}

	int amountToGive = 10;
	
	private ObleViaLevel ObleViaLevel
	{
		get
		{
			if ( !foundLevel )
			{
				foundLevel = UnityEngine.Object.FindObjectOfType<ObleViaLevel>();
			}

			return foundLevel;
		}
	}

	private void SetGravity( float newGravity )
	{
		// Example: a slider value of 9.8 stores -9.8 in the configuration and sets Physics2D
		// gravity y to -9.8, keeping x unchanged.
		GameplayConfigurationConstants.Instance.Gravity = -newGravity;
		Vector2 gravityVec = Physics2D.gravity;
		gravityVec.y = -newGravity;
		Physics2D.gravity = gravityVec;
	}

	private void Teleport( DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		SnowmobileData snowmobile = UnityEngine.Object.FindObjectOfType<SnowmobileData>();

		if ( snowmobile == null )
		{
			return;
		}
		float origChassisOffsetX = snowmobile.Chasis.transform.localPosition.x;
		// The snowmobile stays deactivated until the coroutine places it on the ground.
		snowmobile.gameObject.SetActive( false );

		Vector3 pos = snowmobile.transform.position;
		// Subtracting the chassis offset puts the chassis at the destination: a destination of
		// 1000 with chassis x of 2 moves the root to 998.
		pos.x = teleportDestination - origChassisOffsetX;
		snowmobile.transform.position = pos;
		Camera.main.GetComponent<FollowObject>().ResetFollowPosition();

		ThreadingUtil.Instance.RunLater( FindGroundCoroutine( snowmobile ) );
		parameters.Displayer.CloseConsole();
	}

	private IEnumerator FindGroundCoroutine( SnowmobileData snowmobile )
	{
		const int maxIter = 1000;
		const float aboveOffset = 1000.0f;
		const float yOffset = 15.0f;

		float chassisYOffset = snowmobile.Chasis.transform.localPosition.y;
		float startY = snowmobile.transform.position.y;

		int iter = 0;

		while ( iter < maxIter )
		{
			// Each attempt casts upward from chassis height. If something is overhead, the
			// downward cast starts 1000 above that hit.
			float raycastStartY = startY + chassisYOffset;
			RaycastHit2D above = Physics2D.Raycast( new Vector2( teleportDestination, raycastStartY ), Vector2.up );

			if ( above.collider != null )
			{
				raycastStartY = above.point.y + aboveOffset;
			}

			RaycastHit2D hit = Physics2D.Raycast( new Vector2( teleportDestination, raycastStartY ), Vector2.down );

			if ( hit.collider != null )
			{
				Vector3 pos = snowmobile.transform.position;
				// Places the chassis 15 above the ground hit: ground at 50 with a chassis y offset
				// of 3 puts the root at 62.
				pos.y = hit.point.y + yOffset - chassisYOffset;
				snowmobile.transform.position = pos;
				break;
			}

			yield return null;
			++iter;
		}
		// Reached either on a hit or after 1000 misses, so the snowmobile is shown again in both
		// cases.
		snowmobile.gameObject.SetActive( true );
	}
}
