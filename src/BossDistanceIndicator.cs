/*
 * Keeps a GUI label showing the boss's distance and drives two animator bools. Unobtrusive depends
 * on where the snowmobile sits on screen relative to the label's lower-right corner. Active is set
 * while the boss is left of the camera view and has not caught the player. SetGameSceneController
 * must run before Update, because it sets the animator, format, corner, Boss and camera.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar.Util;

public class BossDistanceIndicator : MonoBehaviour, IAcceptsGameSceneController
{
    public GameSceneController GameController;

    public Text DistanceText;

    private Animator Animator;

    private ChasePlayerBoss Boss;

    private string format;

    private bool wasInUnobtrusiveMode;
    private bool wasActive;

    private int lastDistance;

    private Vector2 lowerRightCorner;

    private UIController UIController;

    private Camera WorldCamera;

    void IAcceptsGameSceneController.SetGameSceneController(GameSceneController controller)
    {
        Animator = GetComponent<Animator>();
        GameController = controller;
        this.UIController = controller.InterfaceController;
        // The label's initial text serves as the format string, with {0} for the distance.
        format = DistanceText.text;
        UpdateDistance(0);

        transform.SetParent(GameController.GUICanvas.transform, false);

        // Get the lower right corner page position.
        Vector3[] corners = new Vector3[4];
        GetComponent<RectTransform>().GetWorldCorners(corners);
        // GetWorldCorners orders the corners bottom-left, top-left, top-right, bottom-right, so
        // index 3 is the lower right. It is read after reparenting so the position reflects the
        // GUI canvas.
        lowerRightCorner = corners[3];

        // Uses the first ChasePlayerBoss found in the scene, which Update reads every frame.
        Boss = GameObject.FindObjectOfType<ChasePlayerBoss>();

        WorldCamera = Camera.main;
    }

    private void Update()
    {
        Vector2 snowmobilePosition = 
            GameController.SnowmobileController.ChassisPhysics.position;

        // If the snowmobile is three meters away from the lower right corner
        // then we are in unobtrusive mode.
        Vector2 testPoint = 
            snowmobilePosition + new Vector2(-3, 3);
        // The point 3 units left of and above the sled is mapped to UI space.
        Vector2 pagePoint = UIController.GamePositionToUIPosition(testPoint);

        // True when that point lies left of and above the label's lower-right corner.
        bool inUnobtrusiveMode = 
            lowerRightCorner.x > pagePoint.x && 
            lowerRightCorner.y < pagePoint.y;

        // The animator is only written when the state changes, and the same holds for Active
        // below.
        if (inUnobtrusiveMode != wasInUnobtrusiveMode)
        {
            wasInUnobtrusiveMode = inUnobtrusiveMode;
            Animator.SetBool("Unobtrusive", inUnobtrusiveMode);
        }

        // Is the boss visible on screen?
        Vector3 worldBoss = 
            Boss.transform.position;
        Vector2 viewportBoss = 
            WorldCamera.WorldToViewportPoint(worldBoss);

        // A viewport x below 0 means the boss is past the left edge of the camera view.
        var active = (!Boss.CaughtPlayer && viewportBoss.x < 0);
        if (active != wasActive)
        { 
            wasActive = active;
            Animator.SetBool("Active", active);
        }

        // Update the distance.
        int distance = Mathf.Max((int)Boss.Distance, 0);
        if (distance != lastDistance)
        { 
            UpdateDistance(distance);
        }
    }

    private void UpdateDistance(int distance)
    {
        DistanceText.text = string.Format(format, distance);
        lastDistance = distance;
    }
}
