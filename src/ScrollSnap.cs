/*
 * Snaps a ScrollRect to whole pages on one axis. OnEndDrag starts a snapping coroutine, and
 * OnBeginDrag or StopSnapping cancels it, so no more than one runs at a time. The coroutine finds
 * the nearest page, moves one page further on a fast swipe and eases there along the curve.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

// This snaps the scroll view on the X or Y axis when the user
// stops dragging.

[RequireComponent(typeof(ScrollRect))]
public class ScrollSnap : UIBehaviour, IEndDragHandler, IBeginDragHandler
{
	public ScrollRect scrollRect;
	
	public SnapDirection direction;
	
	public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);
	public float speed = 1.0f;

	public float MinSwipeToNextPageSpeed = 200f;
	
	
	private Coroutine snapper;
	
	public void StopSnapping()
	{
	    if (snapper != null)
	    {
		    StopCoroutine(snapper);
	    }
		snapper = null;
	}
	
	public void SnapToPage()
	{
		StopSnapping();
		
		snapper = StartCoroutine(SnapRect());
	}
	
	public void OnBeginDrag(PointerEventData eventData)
	{
		StopSnapping();
	}
	
	public void OnEndDrag(PointerEventData eventData)
	{
		SnapToPage();
	}
	
	private IEnumerator SnapRect()
	{
		if (scrollRect == null)
		{
			throw new System.Exception("Scroll Rect can not be null");
		}

		// Figure out how many pages there are.
	    int pageCount = 0;
	    if (direction == SnapDirection.Horizontal)
	    {
            // Pages are content size over viewport size, rounded; content 1000 wide in a 250 wide
            // view gives 4 pages.
            pageCount = Mathf.RoundToInt(scrollRect.content.rect.width / ((RectTransform)scrollRect.transform).rect.width);
	    }
	    else
	    {
	        pageCount = Mathf.RoundToInt(scrollRect.content.rect.height / ((RectTransform)scrollRect.transform).rect.height);
	    }
	    
	    var startNormal = direction == SnapDirection.Horizontal
	        ? scrollRect.horizontalNormalizedPosition
            : scrollRect.verticalNormalizedPosition;
	    
		// Finds target!
	    var delta = 1f / (pageCount - 1f);
	    // Pages sit at evenly spaced normalized positions; with 4 pages delta is 1/3, so a start
	    // of 0.4 gives 1.2 and rounds to page 1.
	    var target = Mathf.RoundToInt(startNormal / delta);

        // If we're moving quickly we should just go to the next page.
        if (direction == SnapDirection.Horizontal)
        {
            // Velocity past MinSwipeToNextPageSpeed moves the target one page: positive toward a
            // lower index, negative toward a higher one.
            if (scrollRect.velocity.x > MinSwipeToNextPageSpeed)
            {
                target--;
            }
            else if (scrollRect.velocity.x < -MinSwipeToNextPageSpeed)
            {
                target++;
            }
        }
        else
        {
            if (scrollRect.velocity.y > MinSwipeToNextPageSpeed)
            {
                target--;
            }
            else if (scrollRect.velocity.y < -MinSwipeToNextPageSpeed)
            {
                target++;
            }
        }

        // Early out if the target is beyond range.
		if (target < 0 || target >= pageCount) {
			// An out-of-range target ends the snap only for restricted movement types; an
			// Unrestricted rect still animates to it.
			if ( scrollRect.movementType != ScrollRect.MovementType.Unrestricted ) {
				yield break;
			}
		}
		var endNormal = delta * target;

		
		// Start animation.
	    var duration = Mathf.Abs((endNormal - startNormal) * (pageCount - 1f) / speed);
		
		// Duration is the pages travelled divided by speed: going from 0.4 to 1/3 with 4 pages is
		// 0.2 pages, which takes 0.2 seconds at speed 1. The timer is clamped at 1, so the last
		// frame lands on the curve's end.
		var timer = 0f;
	    var playedVibration = false;
		while (timer < 1.0f) {
			timer = Mathf.Min(1f, timer + Time.deltaTime / duration);

			var value = startNormal + (endNormal - startNormal) * curve.Evaluate(timer);
			if (direction == SnapDirection.Horizontal)
			{
			    scrollRect.horizontalNormalizedPosition = value;
			}
			else
			{
			    scrollRect.verticalNormalizedPosition = value;
			}

		    // Plays a built-in vibration effect once, when the animation passes 90 percent.
		    if (timer >= 0.9f && !playedVibration)
		    {
		        playedVibration = true;
		        VibrationManager.PlayBuiltinEffect(VibrationEffect.Silent);
		    }

			yield return new WaitForEndOfFrame();
		}
	}
}
