/*
 * Base class for scene roots. Each one posts its notification from Awake with itself as the
 * sender, and the Escape key reaches EscapePressed only when no queued message is current.
 */
using Rebar;
using Rebar.Util;
using System.Collections.Generic;
using UnityEngine;

public abstract class SceneController : ScreenRoot
{
	protected abstract string NotificationName { get; }

	protected override void Awake()
	{
        base.Awake();
		// This is posted after base.Awake, so a pending SceneLoadHelper.RunOnLoad observer
		// receives a set-up controller.
		NotificationCenter.DefaultCenter.PostNotification(NotificationName, this);

        if (!SaveGameSet)
        {
            SaveGame = ObleViaSaveManager.Instance.CurrentSaveGame;
        }
	}

	public virtual void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
	{
        this.SaveGame = game;
	}

    protected virtual void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape) && Rebar.Sauron.SauronBehaviour.EscapePressedCanContinue())
        {
            if (MessageQueue.ActiveQueue == null)
            {
                EscapePressed();
            }
        }
    }
}
