/*
 * When its level's controller posts game-started, evaluates Expression against the save game's
 * global variables. If the result is nonzero, it instantiates every prefab and hands the
 * controller to an IAcceptsGameSceneController on each instance's root object.
 */
using UnityEngine;
using Rebar.Util;

public class InstantiateAtGameStart : MonoBehaviour
{
    public ObleViaLevel Level;
    public string Expression;
    public GameObject[] Prefabs;

    void Start()
    {
        // Registered in Start and filtered on Level.GameController as sender, so Level must be set
        // by then.
        NotificationCenter.DefaultCenter.AddObserver(GameStarted, "GameSceneControllerGameStarted", Level.GameController);
    }

    void GameStarted(Notification note)
    {
		EvaluatorExpression expr = ExpressionParser.ParseInfixToExpression(Expression);
		if (expr == null)
		{
			// An unparsable expression spawns nothing.
			Debug.LogWarning("Couldn't parse expression \"" + Expression + "\"");
		}
		else if (expr.GetValue(Level.GameController.SaveGame.Variables.GlobalContext) != 0)
		{
			DoInstantiate(Prefabs);
		}
    }

    void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    void DoInstantiate(GameObject[] prefabs)
    {
        foreach (var prefab in prefabs)
        {
            // Each instance keeps the prefab's own stored position and rotation.
            var instance = (GameObject)Object.Instantiate(prefab);
            var controllable = instance.GetComponent(typeof(IAcceptsGameSceneController)) as IAcceptsGameSceneController;
            if (controllable != null)
            {
                controllable.SetGameSceneController(Level.GameController);
            }
        }
    }

}
