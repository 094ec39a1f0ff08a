/*
 * Shows the coins earned from tricks above the rider and pays them out. Awake subscribes to the
 * trick notifications and then hides the object. The handlers keep working while it is hidden and
 * show it again. While the rider is airborne, Update pulses the label whenever the running value
 * changes. Landing or crashing freezes the label, and AnimationFinished hides it and awards
 * totalValue.
 */
using UnityEngine;
using Rebar.Util;
using UnityEngine.UI;


public class TrickCashUpdater : MonoBehaviour
{
	public GameSceneController GameController;
	public Text TrickValueText;
	private Animator Animator;

	private bool onGroundWaitingForAnimationToFinish;
	private int displayedTrickValue;
	private int totalValue;

	void Awake()
	{
		Rebar.Util.NotificationCenter.DefaultCenter.AddObserver(TrickStarted, Trickster.TrickStartedNotification);
		Rebar.Util.NotificationCenter.DefaultCenter.AddObserver(TrickStarted, Trickster.FlippedNotification);
		Rebar.Util.NotificationCenter.DefaultCenter.AddObserver(TrickLanded, Trickster.TrickLandedNotification);
		Rebar.Util.NotificationCenter.DefaultCenter.AddObserver(TrickNotLanded, Trickster.TrickNotLandedNotification);
		Animator = GetComponent<Animator>();

		// Update stops while the object is inactive, so value polling happens only while the label
		// is shown.
		gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		Rebar.Util.NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	void TrickStarted(Notification note)
	{
		if (onGroundWaitingForAnimationToFinish)
		{
			// A new trick starting before the last landing animation ends settles the pending
			// award first, so it is not lost.
			AnimationFinished();
		}

		if (!gameObject.activeSelf)
		{
			Animator.SetTrigger("Pulse");
			displayedTrickValue = GetCurrentTrickValueForDisplay();
			TrickValueText.text = "+" + displayedTrickValue;
			onGroundWaitingForAnimationToFinish = false;
			gameObject.SetActive(true);
		}
	}

	void TrickLanded(Notification note)
	{
		// The landed total goes through the currency multiplier for display, but the raw total is
		// kept for the payout.
		totalValue = note.UserInfo.Get(Trickster.TotalValueKey, 0);
		TrickValueText.text = "+" + GetCurrencyValueForDisplay(totalValue);
		Animator.SetTrigger("Land");
		onGroundWaitingForAnimationToFinish = true;
	}
	
	void TrickNotLanded(Notification note)
	{
		// Stored as a negative number, so AnimationFinished passes a negative amount for a crash.
		totalValue = -note.UserInfo.Get(Trickster.TotalValueKey, 0);
		TrickValueText.text = totalValue.ToString();
		Animator.SetTrigger("Crash");
		onGroundWaitingForAnimationToFinish = true;
	}
	
	void Update()
	{
		// Frozen after touchdown so the landed or crashed figure stays on screen.
		if (!onGroundWaitingForAnimationToFinish)
		{
			int newTrickValue = GetCurrentTrickValueForDisplay();
			if (newTrickValue != displayedTrickValue)
			{
				displayedTrickValue = newTrickValue;
				Animator.SetTrigger("Pulse");
				TrickValueText.text = "+" + displayedTrickValue;
			}
		}
	}

	int GetCurrentTrickValueForDisplay()
	{
		return GetCurrencyValueForDisplay(GameController.SnowmobileController.TrickRider.TrickValue);
	}

	int GetCurrencyValueForDisplay(int value)
	{
		// For example, a value of 10 with a multiplier of 1.5 shows 15; the result is truncated.
		return (int)(value * Catalog.Instance.GetValue("Currency.Multiplier", null, 1));
	}

	void AnimationFinished()
	{
		gameObject.SetActive(false);

		// Tutorial locations use a different award call than normal play.
		if (GameController.IsTutorialLocation)
		{
			UIController.AwardedCurrencyDuringGameplay(totalValue, "trick");
		}
		else
		{
			UIController.AwardCurrencyDuringGameplay(totalValue, "trick");
		}
		onGroundWaitingForAnimationToFinish = false;
	}
}
