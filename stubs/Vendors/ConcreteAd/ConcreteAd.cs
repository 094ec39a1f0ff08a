// Stand-in for the studio's ConcreteAd promotional-ad SDK, which fetches its ads from the studio's ad
// server. That server is not here, so every request answers that there is no ad inventory; a shown ad
// (never reached in this build) opens and closes at once.
using System;
using UnityEngine;

public class ConcreteAd
{
	public class AdLoadEventArgs : EventArgs
	{
		public string Error { get; private set; }

		public AdLoadEventArgs(string error)
		{
			Error = error;
		}
	}

	public class AdClickedEventArgs : EventArgs
	{
	}

	public event EventHandler<AdLoadEventArgs> AdLoadSucceeded;
	public event EventHandler<AdLoadEventArgs> AdLoadFailed;
	public event EventHandler<EventArgs> WillShow;
	public event EventHandler<EventArgs> DidShow;
	public event EventHandler<EventArgs> WillClose;
	public event EventHandler<EventArgs> DidClose;
	public event EventHandler<AdClickedEventArgs> AdClicked;

	public string UnitID { get; private set; }
	public bool IsInterstitial { get; private set; }

	public ConcreteAd(string unitID, bool isInterstitial)
	{
		UnitID = unitID;
		IsInterstitial = isInterstitial;
	}

	public void RequestAd()
	{
		if (AdLoadFailed != null)
			AdLoadFailed(this, new AdLoadEventArgs("No available ad inventory"));
	}

	public void Show(Vector2 normalizedAnchorCoordinates, int initialZOrder, string sortingLayerName, int gameObjectLayer, Transform parent)
	{
		if (WillShow != null) WillShow(this, EventArgs.Empty);
		if (DidShow != null) DidShow(this, EventArgs.Empty);
		if (WillClose != null) WillClose(this, EventArgs.Empty);
		if (DidClose != null) DidClose(this, EventArgs.Empty);
	}
}
