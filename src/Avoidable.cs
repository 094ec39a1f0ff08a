using UnityEngine;

/// <summary>
/// Watches one obstacle and, once the snowmobile has gone past it without destroying, exploding or
/// dismantling it, increments one stat and posts AvoidedNotification.
/// </summary>
public class Avoidable : MonoBehaviour 
{
    public enum Variable
    {
        HayBalesAvoided,
        SnowmenAvoided,
        ScarecrowsAvoided,
        HayBaleStacksAvoided,
        CampfiresAvoided,
        SpringyTreeTrapsAvoided,
        BarrelsAvoided,
        VolcanoesAvoided,
        GeysersAvoided,
        LakesCrossed,
        IcebergsCrossed
	}

    public const string AvoidedNotification = "AvoidableAvoidedNotification";

    /// <summary>
    /// Added to the obstacle's x. The obstacle counts as passed only once the chassis is more than
    /// this far to its right.
    /// </summary>
    private const float SnowmobileLength = 5;
    /// <summary>
    /// This is a squared speed, so the body must be moving slower than about 0.32 units per second.
    /// </summary>
    private const float MaxSquaredVeocityForAvoided = 0.1f;

    /// <summary>
    /// The root decoration will be responsiple for tracking the
    /// progression of this avoidable.  If this is null, then it
    /// is assumed not to be relevant to avoidance.
    /// </summary>
    public Decoration DecorationRoot;

    /// <summary>
    /// Having no body implies that the snowmobile think there is
    /// apre-hit when there is none.
    /// </summary>
    public Rigidbody2D MyBody;

    /// <summary>
    /// Having no breakabl implies that the snowmobile think there is
    /// apre-hit when there is none.
    /// </summary>
    public BreakablePart Breakable;

    /// <summary>
    /// Having no dismantleable implies that the snowmobile think there is
    /// apre-hit when there is none.
    /// </summary>
    public RootPart Dismantleable;

    /// <summary>
    /// This exists so that BoulderPlacement can set thigns to null.
    /// </summary>
    public MonoBehaviour OtherFailableAvoidable;

    /// <summary>
    /// These record which references were set at Awake. A reference that later reads as null then
    /// means the object was destroyed, not that it was never assigned.
    /// </summary>
    private bool bodyAssigned;
    private bool breakableAssigned;
    private bool dismantleableAssigned;

    public Variable VariableToIncrementOnAvoided; 

    /// <summary>
    /// This is reached only through CheckForAvoidance, which is scheduled only when DecorationRoot
    /// is set.
    /// </summary>
    private void Avoided()
    {
        Stats stats = DecorationRoot.Controller.SaveGame.Stats;
        switch (VariableToIncrementOnAvoided)
        {
			case Variable.HayBalesAvoided:
				stats.IncrementHayBalesAvoided(1);
				break;
			case Variable.SnowmenAvoided:
				stats.IncrementSnowmenAvoided(1);
				break;
			case Variable.ScarecrowsAvoided:
				stats.IncrementScarecrowsAvoided(1);
				break;
			case Variable.HayBaleStacksAvoided:
				stats.IncrementHayBaleStacksAvoided(1);
				break;
			case Variable.CampfiresAvoided:
				stats.IncrementCampfiresAvoided(1);
				break;
			case Variable.SpringyTreeTrapsAvoided:
				stats.IncrementSpringyTreeTrapsAvoided(1);
				break;
			case Variable.BarrelsAvoided:
				stats.IncrementBarrelsAvoided(1);
				break;
			case Variable.VolcanoesAvoided:
				stats.IncrementVolcanoesAvoided(1);
				break;
			case Variable.LakesCrossed:
				stats.IncrementLakesCrossed(1);
				break;
			case Variable.IcebergsCrossed:
				stats.IncrementIcebergsCrossed(1);
				break;
			case Variable.GeysersAvoided:
				stats.IncrementGeysersAvoided(1);
				break;
        }
        Rebar.Util.NotificationCenter.DefaultCenter.PostNotification(AvoidedNotification, this);
    }

    private void Awake()
    {
        // The bool conversion uses Unity's object test, which is false for destroyed objects as
        // well as null ones.
        bodyAssigned = (bool)MyBody;
        breakableAssigned = (bool)Breakable;
        dismantleableAssigned = (bool)Dismantleable;

        // Clearing a wrong type here keeps the IFailableAvoidable cast in FailedToAvoid from
        // throwing.
        if (OtherFailableAvoidable && !(OtherFailableAvoidable is IFailableAvoidable))
        {
            Debug.LogWarning(OtherFailableAvoidable + " does not implement IFailableAvoidable.");
            OtherFailableAvoidable = null;
        }
    }

    private void Start()
    {
        // Obstacles that have already failed or already been passed when they start are never
        // counted.
        if (DecorationRoot && !FailedToAvoid() && !SnowmobilePassedObstacle())
        { 
            // Polls every 0.3 s, starting 0.3 s after Start, rather than every frame.
            InvokeRepeating("CheckForAvoidance", 0.3f, 0.3f);
        }
    }

    private void CheckForAvoidance()
    {
        // Failure is checked before passing, so an obstacle that was hit and then left behind is
        // not counted.
        if (FailedToAvoid())
        { 
            CancelInvoke("CheckForAvoidance");
        }
        else if (SnowmobilePassedObstacle())
        {
            CancelInvoke("CheckForAvoidance");
            Avoided();
        }
    }

    /// <summary>
    /// The snowmobile is said to have passed the obstacle when its
    /// left edge has a higher x than the right side of the avoid.
    /// </summary>
    /// <returns><c>true</c>, if snowobile passed obstacle, <c>false</c>.</returns>
    private bool SnowmobilePassedObstacle()
    {
        GameSceneController controller = 
            DecorationRoot.Controller;
        SnowmobileController snowmobile =
            controller.SnowmobileController;
        Rigidbody2D snowmobileChassis = 
            snowmobile.ChassisPhysics;
        Vector2 snowmobilePosition = 
            snowmobileChassis.position;

        Vector2 position = MyBody ? 
            MyBody.position : 
            (Vector2)transform.position;

        // For example, an obstacle at x = 10 counts once the chassis is past x = 15. A loose body
        // must also be asleep or nearly still, so one that is still rolling waits.
        return position.x + SnowmobileLength < snowmobilePosition.x && (!MyBody || MyBody.IsSleeping() || MyBody.velocity.sqrMagnitude < MaxSquaredVeocityForAvoided); 
    }

    private bool FailedToAvoid()
    {
        // If the decoration was assigned, but has been destroyed
        // then this avoid has failed.
        if (!MyBody && bodyAssigned)
        {
            return true;
        }
        if (!Breakable && breakableAssigned)
        {
            return true;
        }
        if (!Dismantleable && dismantleableAssigned)
        {
            return true;
        }
        
        // IF one of the objects is exploded or dismantled,
        // then this avoid has failed.
        if (Dismantleable)
        {
            if (Dismantleable.Exploded || Dismantleable.Dismantled)
            {
                return true;
            }
        }

        if (OtherFailableAvoidable && 
            ((IFailableAvoidable)OtherFailableAvoidable).FailedToAvoid)
        {
            return true;
        }

        // If the game has either crashed or ended, we have to mark
        // every other obstacle as "failed"
        GameSceneController.GameState gameState =
            DecorationRoot.Controller.State;
        // Once the run crashes or ends, anything not yet passed is treated as failed and never
        // counted.
        if (gameState == GameSceneController.GameState.Crash ||
           gameState == GameSceneController.GameState.GameOver)
        {
            return true;
        }

        return false;
    }
}
