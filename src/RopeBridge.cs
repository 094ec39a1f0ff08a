/*
 * Sets one break force for all planks, plays a sound and frees plank motors when the bridge
 * breaks, and keeps a one-second cooldown for bounces.
 */
using UnityEngine;
using Rebar.Util;

public class RopeBridge : MonoBehaviour {

    public string BreakForceFunction = "1000";
    public Plank[] Planks;

    // Use this for initialization
    void Awake () {
        bool dontCare;
        // The success flag is ignored, and the function is evaluated once with a null argument;
        // the default "1000" gives every plank a threshold of 1000.
        EvaluatorFunc evaluatorFunc = ExpressionParser.ParseInfixToFunction(BreakForceFunction,out dontCare);
        double breakForce = evaluatorFunc(null);
        foreach (var p in Planks) {
            p.ForceThreshold = breakForce;
        }
    }

    public void Break(){
        SoundManager.PlaySound(SoundEffect.GameplayRopeBridgeBreak);
        var myPlanks = Planks;//copy reference to enumerate on
        foreach (var p in myPlanks) {
            p.BridgeBroken();
        }
    }

    private const float AirTimeForBounceSound = 1f;
    bool bounceSoundDisabled = false;

    public void Bounce(Rigidbody2D rigidbody){
        if(bounceSoundDisabled){
            return;
        }
        // With gravity y of −9.81 and an air time of 1, a body leaving at 6 upward gives −4.905 +
        // 6 = 1.095; multiplying by 1 leaves it unchanged.
        float enterVelocity = 0.5f*Physics2D.gravity.y * AirTimeForBounceSound + rigidbody.velocity.y;
        float exitVelocity = enterVelocity * AirTimeForBounceSound;
        if(exitVelocity > 0){
            bounceSoundDisabled = true;
            // Bounce handling is blocked until RunLater clears the flag one second later.
            ThreadingUtil.Instance.RunLater(()=>{bounceSoundDisabled = false;}, AirTimeForBounceSound);
        }
    }

}
