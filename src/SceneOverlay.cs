/*
 * An overlay screen that reports its appearing and disappearing to the ScreenRoot that owns it;
 * setting Controller also copies that root's SaveGame. Opening and closing set animating, which
 * blocks back navigation until they finish. With no animator on open, or no Dismiss parameter on
 * close, the finish step runs at once.
 */
using UnityEngine;
using System.Linq;

public class SceneOverlay : ScreenRoot
{
	private bool animating;

	private ScreenRoot controller;
	public ScreenRoot Controller
	{
		get
		{
			return controller;
		}
		set
		{
			controller = value;
			this.SaveGame = controller.SaveGame;
		}
	}

	public bool Opaque;

	public void CloseAnimationFinished()
	{
		animating = false;
		// The object is destroyed before the controller and DidDisappear are told, so they run
		// after the overlay has begun to go away.
		Destroy(gameObject);
		Controller.OverlayDidDisappearInternal(this);
		DidDisappear();
	}

	protected virtual void DidDisappear()
	{
	}

	public void OpenAnimationFinished()
	{
		// Makes the open finish step run once: a second call does nothing after animating has
		// cleared.
		if (animating)
		{
			animating = false;
			Controller.OverlayDidAppearInternal(this);
			DidAppear();
		}
	}

	protected virtual void DidAppear()
	{
	}

	public void AnimateOpen()
	{
		animating = true;
		if (!UIAnimator)
		{
			OpenAnimationFinished();
		}
	}

	public virtual void Close()
	{
		animating = true;
		Controller.OverlayWillDisappearInternal(this);
		bool didAnimateShut = false;
		if (UIAnimator)
		{
			if (UIAnimator.parameters.Any(p => p.name == "Dismiss"))
			{
				GetComponent<Animator>().SetBool("Dismiss", true);
				didAnimateShut = true;
			}
		}
		if (!didAnimateShut)
		{
			CloseAnimationFinished();
		}
	}

	public override void NavigateBack()
	{
		if (!animating)
		{
			Close();
		}
	}
}
