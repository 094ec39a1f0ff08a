using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The title scene's controller. Its Awake posts "MainSceneLoaded", which the save manager and
/// GameSceneController.NavigateBack wait for; its play button goes to the game scene.
/// </summary>
public class MainSceneController : SceneController
{
	public const string MainSceneLoadedNotification = "MainSceneLoaded";

	protected override string NotificationName
	{
		get { return MainSceneLoadedNotification; }
	}

	public void Play()
	{
		SceneLoadHelper.LoadWithSceneTransition("GameScene", GameSceneController.GameSceneLoadedNotification, SaveGame, GameSceneController.Settings());
	}

	public override void EscapePressed()
	{
		Application.Quit();
	}
}
