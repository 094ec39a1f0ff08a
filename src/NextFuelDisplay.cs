using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the distance in metres to the nearest gas tank ahead of the sled, if it is under 1000.
/// Tanks are tracked through created and destroyed notifications and kept sorted by x. Updates stay
/// disabled until the game is in Play, when the sled's chassis body is taken from the controller.
/// </summary>
public class NextFuelDisplay : MonoBehaviour
{
    public GameSceneController Controller;
    public GameObject DisplayBody;
    public Text DisplayText;

    private Rigidbody2D sledBody;
    private List<Transform> gasTanks = new List<Transform>();

    // Use this for initialization
    void Start()
    {
        NotificationCenter.DefaultCenter.AddObserver(GasCreated, "GasTankCreatedNotification");
        NotificationCenter.DefaultCenter.AddObserver(GasDestroyed, "GasTankDestroyedNotification");

        if (Controller.State == GameSceneController.GameState.Play)
        {
            GameStarted(null);
        }
        else
        {
            NotificationCenter.DefaultCenter.AddObserver(GameStarted,
                                                         "GameSceneControllerGameStarted",
                                                         Controller);
            // Update stays off until GameStarted sets sledBody, which Update reads every frame.
            enabled = false;
        }
    }

    void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    // Update is called once per frame
    void Update()
    {
        float distance = 0.0f;
        float xSled = sledBody.position.x;
        // Sorting by x puts the first tank with a positive distance nearest ahead; for example, a
        // sled at 100 with tanks at 50 and 350 shows "250m".
        foreach (Transform gasTank in gasTanks)
        {
            distance = gasTank.position.x - xSled;
            // If the nearest tank ahead is 1000 or more away, the later tanks are farther still,
            // so the display hides.
            if (distance > 0.0f && distance < 1000.0f)
            {
                if (!DisplayBody.activeSelf)
                {
                    DisplayBody.SetActive(true);
                }
                DisplayText.text = string.Format("{0}m", (int) distance);
                return;
            }
        }
        if (DisplayBody.activeSelf)
        {
            DisplayBody.SetActive(false);
            DisplayText.text = string.Empty;
        }
    }

    void GameStarted(Notification note)
    {
        sledBody = Controller.SnowmobileController.ChassisPhysics;

        enabled = true;
    }

    void GasCreated(Notification note)
    {
        gasTanks.Add(((GasTank) note.Sender).transform);
        // The list is re-sorted on each add so that it stays in ascending x order for Update.
        gasTanks.Sort(
            (Transform a, Transform b) => { return a.position.x.CompareTo(b.position.x); });
    }

    void GasDestroyed(Notification note)
    {
        gasTanks.Remove(((GasTank) note.Sender).transform);
    }
}
