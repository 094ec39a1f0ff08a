/*
 * Adds a start threshold and a one-time catch to the chase. The base movement runs only once the
 * sled's x passes StartMovingDistance. The first frame Distance is negative sets CaughtPlayer,
 * switches the listed objects on and off, and ends all further updates. The catch state is exposed
 * as BossCaughtPlayer, 1 or 0.
 */
using UnityEngine;

public class ChasePlayerBoss : ChaseBoss
{
    public GameObject[] ActivateOnCatch;
    public GameObject[] DeactivateOnCatch;

    public float StartMovingDistance = -1;
    public float CatchOffset = -3;

    public bool CaughtPlayer { get; private set; }

    public override void SetGameSceneController(GameSceneController controller)
    {
        base.SetGameSceneController(controller);
        Controller.SaveGame.Variables.LocalContext.Add("BossCaughtPlayer", GetCaughtPlayer);
        Controller.SaveGame.Variables.GlobalContext.Add("BossCaughtPlayer", GetCaughtPlayer);
    }

    protected override void OnDestroy()
    {
        Controller.SaveGame.Variables.LocalContext.RemoveVariable("BossCaughtPlayer");
        Controller.SaveGame.Variables.GlobalContext.RemoveVariable("BossCaughtPlayer");
        base.OnDestroy();
    }

    protected override void Update()
    {
        if (!CaughtPlayer)
        {
            if (Controller.SnowmobileController.ChassisPhysics.position.x > StartMovingDistance)
            {
                base.Update();
            }

            // Checked even before movement starts; with CatchOffset -3, a sled at 20 and this
            // object at 18 give -1, so a catch triggers once this object is within 3 units behind
            // the sled.
            if (Distance < 0)
            {
                CaughtPlayer = true;
                foreach (var go in ActivateOnCatch)
                {
                    go.SetActive(true);
                }
                foreach (var go in DeactivateOnCatch)
                {
                    go.SetActive(false);
                }
            }
        }
    }

    public float Distance
    {
        get
        {
            return Controller.SnowmobileController.ChassisPhysics.position.x - transform.position.x + CatchOffset;
        }
    }



    double GetCaughtPlayer()
    {
        return CaughtPlayer ? 1 : 0;
    }
}
