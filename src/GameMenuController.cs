using UnityEngine;

/// <summary>
/// Base of the game scene's menus and displays. Many of them come from prefabs, which can't
/// reference the scene, so the scene's controller is found on first use.
/// </summary>
public class GameMenuController : MonoBehaviour
{
	private GameSceneController gameController;
	public GameSceneController GameController
	{
		get
		{
			if (!gameController)
			{
				gameController = FindObjectOfType<GameSceneController>();
			}
			return gameController;
		}
	}

	public UIController InterfaceController
	{
		get { return GameController.InterfaceController; }
	}
}
