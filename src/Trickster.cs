/*
 * Tracks the value of one airborne run of tricks and announces it through NotificationCenter.
 * StartTrick and TrickFinished mark one held trick; its value comes from the catalog's
 * "Tricks.Value" expression, evaluated with the seconds held. Flipped adds a fixed amount per
 * flip. Landed reports the full total and resets the counts. Crashed reports only the risked part,
 * which leaves out flips, and then resets.
 */
using UnityEngine;
using Rebar.Util;
using System.Collections.Generic;

public class Trickster : MonoBehaviour
{
	public const string TrickStartedNotification = "TricksterTrickStarted";
	public const string TrickEndedNotification = "TricksterTrickEnded";
	public const string TrickLandedNotification = "TricksterTrickLanded";
	public const string TrickNotLandedNotification = "TricksterTrickNotLanded";
	public const string FlippedNotification = "TricksterFlipped";
	public const string TotalValueKey = "value";
	public SaveGame SaveGame;
	public bool IsTricking;
	public bool TrickAlmostDone;
	public int TrickCount;

	public int TrickValue
	{
		get
		{
			// Flip value is added on top of the risked value, so a crash never reports it.
			return RiskedValue + flipValues;
		}
	}

	public int RiskedValue
	{
		get
		{
			int retVal = finishedTrickValues;
			// The held trick counts live, using the time since StartTrick.
			if (IsTricking)
			{
				retVal += CalculateTrickValue(Time.time - trickStartTime);
			}

			return retVal;
		}
	}

	private int finishedTrickValues;
	private int flipValues = 0;
	private float trickStartTime;
	private EvaluatorVariables context = new EvaluatorVariables();

	public void StartTrick()
	{
		// Repeated calls during one trick keep the original start time.
		if (!IsTricking)
		{
			IsTricking = true;
			NotificationCenter.DefaultCenter.PostNotification(TrickStartedNotification, this);
			
			trickStartTime = Time.time;
		}
	}

	void OnDestroy()
	{
		StopBuildup();
	}

	public void TrickFinished()
	{
		if (IsTricking)
		{
			TrickCount += 1;
			IsTricking = false;
			TrickAlmostDone = false;
			float time = Time.time - trickStartTime;

			// Banks the finished trick so RiskedValue no longer has to time it.
			finishedTrickValues += CalculateTrickValue(time);

			StopBuildup();
			
			NotificationCenter.DefaultCenter.PostNotification(TrickEndedNotification, this);
		}
	}

	private void StopBuildup()
	{
	}
	
	public void AlmostDoneWithTrick()
	{
		TrickAlmostDone = true;
	}
	
	public void Flipped()
	{
		NotificationCenter.DefaultCenter.PostNotification(FlippedNotification, this);
		
		TrickCount += 1;
		float multiplier = (float)Catalog.Instance.GetValue("Tricks.CurrencyMultiplier", null, 1);
		// Each flip adds the truncated catalog multiplier; for example, 2.7 adds 2.
		flipValues += (int)(multiplier);
	}
	
	public void Landed()
	{
		// Total trick value
		int trickValue = TrickValue;
		
		// Hooking into Analytics
		SaveGame.Stats.IncrementTrickCoins(trickValue);
		// The count includes both finished tricks and flips.
		SaveGame.Stats.IncrementTrickCount(TrickCount);
		
		NotificationCenter.DefaultCenter.PostNotification(TrickLandedNotification, this, new Dictionary<string, object>() { { TotalValueKey, trickValue } });

		// reset tricks
		TrickCount = 0;
		finishedTrickValues = 0;
		flipValues = 0;
		
		StopBuildup();
	}
	
	public void Crashed()
	{
		// A crash with no trick held and none completed posts nothing and plays no sound.
		if (IsTricking || TrickCount > 0)
		{
			NotificationCenter.DefaultCenter.PostNotification(TrickNotLandedNotification, this, new Dictionary<string, object>() { { TotalValueKey, RiskedValue } });
			
			TrickCount = 0;
			finishedTrickValues = 0;
			flipValues = 0;
			
			IsTricking = false;
			StopBuildup();
			
			SoundManager.PlaySound(CollectionUtil.RandomElement(new SoundEffect[] { SoundEffect.GameplayTrickCoinsNegative1, SoundEffect.GameplayTrickCoinsNegative2, SoundEffect.GameplayTrickCoinsNegative3 }));
		}
	}

	private int CalculateTrickValue(float secondsHeld)
	{
		// Exposes the hold time to the catalog expression under the name "secondsHeld".
		context["secondsHeld"] = secondsHeld;
		return (int) Catalog.Instance.GetValue("Tricks.Value", context);
	}
}
