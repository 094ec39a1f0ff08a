/*
 * Tracks whether any pointer is pressing this UI element. Each press raises a counter and stamps
 * TouchTime, each release lowers the counter, and IsDown is true while the count is above zero.
 * Subclasses can extend TouchDown and TouchUp, which run before the public events fire.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Rebar.Util;

public class HoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

	public delegate void TouchedDelegate();

	public float TouchTime;

	public event TouchedDelegate TouchedDownEvent;
	
	public event TouchedDelegate TouchedUpEvent;

	private int pointerCount;

	public bool IsDown
	{
		get
		{
			return pointerCount > 0;
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		TouchDown(eventData);
		if(TouchedDownEvent != null)
			TouchedDownEvent();
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		TouchUp(eventData);
		if(TouchedUpEvent != null)
			TouchedUpEvent();
	}

	protected virtual void TouchDown(PointerEventData eventData)
	{
		TouchTime = Time.time;
		pointerCount ++;
	}

	protected virtual void TouchUp(PointerEventData eventData)
	{
		pointerCount --;
	}
}
