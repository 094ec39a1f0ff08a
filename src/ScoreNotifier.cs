/*
 * Fills a score popup with a reason and a plus-prefixed amount, so 50 shows as "+50". SetPrevious
 * moves an earlier popup under NextNotificationContainer, which stacks the notifications.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreNotifier : MonoBehaviour
{
    const string ReasonFormat = "{0}";
    const string AmountFormat = "+{0}";
	
    public Text Reason;
    public Text Amount;
    public Transform NextNotificationContainer;
	
	public void SetPrevious(GameObject previousNotifier)
	{
		if (previousNotifier != null)
		{
			previousNotifier.transform.parent = NextNotificationContainer;
		}
	}
	
	public void SetReason(string reason)
	{
		Reason.text = string.Format(ReasonFormat, reason);
	}
	
	public void SetAmount(int amount)
	{
		Amount.text = string.Format(AmountFormat, amount);
	}
}
