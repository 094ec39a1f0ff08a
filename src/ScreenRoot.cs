using System;
using Rebar.Util;
using UnityEngine;

/// <summary>
/// A screen that holds the save game it shows and opens overlays over itself, one at a time. Scene
/// controllers and overlays are both screens, so an overlay can open overlays of its own.
/// </summary>
public class ScreenRoot : MonoBehaviour
{
	public const string CoinStoreOverlayName = "CoinStore";

	/// <summary>
	/// Animates the screen's own open and close; overlays without one open and close at once.
	/// </summary>
	public Animator UIAnimator;

	private SaveGame saveGame;
	public SaveGame SaveGame
	{
		get { return saveGame; }
		set
		{
			saveGame = value;
			SaveGameSet = true;
		}
	}

	public bool SaveGameSet { get; private set; }

	public SceneOverlay CurrentSceneOverlay { get; private set; }

	private bool mainContentHidden;
	/// <summary>
	/// True while an opaque overlay covers this screen.
	/// </summary>
	public virtual bool MainContentHidden
	{
		get { return mainContentHidden; }
		set { mainContentHidden = value; }
	}

	protected virtual void Awake()
	{
		if (!UIAnimator)
		{
			UIAnimator = GetComponent<Animator>();
		}
	}

	public void OpenOverlay(string name)
	{
		OpenOverlay(name, null);
	}

	/// <summary>
	/// Loads the overlay prefab by name and shows it over this screen. The callback gets the new
	/// overlay before it animates open.
	/// </summary>
	public void OpenOverlay(string name, Action<SceneOverlay> callback)
	{
		PrefabLoader.Load(name, prefab =>
		{
			if (prefab == null)
			{
				Debug.LogError("No overlay named " + name);
				return;
			}
			var overlay = ((GameObject)Instantiate(prefab)).GetComponent<SceneOverlay>();
			overlay.transform.SetParent(transform, false);
			overlay.Controller = this;
			CurrentSceneOverlay = overlay;
			OverlayWillAppear(overlay);
			if (callback != null)
			{
				callback(overlay);
			}
			overlay.AnimateOpen();
		});
	}

	public void OpenCoinStore(string source)
	{
		OpenOverlay(CoinStoreOverlayName, overlay => ((CoinPacksMenuController)overlay).StoreSource = source);
	}

	public void OverlayDidAppearInternal(SceneOverlay overlay)
	{
		if (overlay.Opaque)
		{
			MainContentHidden = true;
		}
		OverlayDidAppear(overlay);
	}

	public void OverlayWillDisappearInternal(SceneOverlay overlay)
	{
		if (overlay.Opaque)
		{
			MainContentHidden = false;
		}
		OverlayWillDisappear(overlay);
	}

	public void OverlayDidDisappearInternal(SceneOverlay overlay)
	{
		if (CurrentSceneOverlay == overlay)
		{
			CurrentSceneOverlay = null;
		}
		OverlayDidDisappear(overlay);
	}

	protected virtual void OverlayWillAppear(SceneOverlay overlay)
	{
	}

	protected virtual void OverlayDidAppear(SceneOverlay overlay)
	{
	}

	protected virtual void OverlayWillDisappear(SceneOverlay overlay)
	{
	}

	protected virtual void OverlayDidDisappear(SceneOverlay overlay)
	{
	}

	/// <summary>
	/// Back goes to the open overlay first; with none open the screen goes back itself.
	/// </summary>
	public virtual void EscapePressed()
	{
		if (CurrentSceneOverlay != null)
		{
			CurrentSceneOverlay.EscapePressed();
		}
		else
		{
			NavigateBack();
		}
	}

	public virtual void NavigateBack()
	{
	}
}
