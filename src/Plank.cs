/*
 * One hinged plank of a rope bridge. While touched, it compares its hinge's reaction force with
 * the threshold the bridge assigns. Once that is exceeded, it breaks the bridge and removes its
 * own joint; bodies leaving it are passed to the bridge's bounce check.
 */
using UnityEngine;

public class Plank : MonoBehaviour {

    void Start () {
        joint = GetComponent<HingeJoint2D>();
        if(joint == null){
            // Unity still sends collision messages to disabled behaviours, so CheckJointForce
            // guards against a null joint as well.
            enabled = false;
        }
    }

    public RopeBridge Bridge;

    private HingeJoint2D joint;
    public double ForceThreshold {get;set;}

    void OnCollisionEnter2D(Collision2D collision) {
        CheckJointForce();
    }

    void OnCollisionStay2D(Collision2D collision) {
        CheckJointForce();
    }

    private void OnCollisionExit2D(Collision2D collision) {
        Bridge.Bounce(collision.rigidbody);
    }
    private void CheckJointForce(){
        if(joint == null){
            return;
        }
        float force = joint.GetReactionForce(Time.fixedDeltaTime).magnitude;
        if(force > ForceThreshold){
            Bridge.Break();
            // Clearing the field makes later checks return at once, so this plank cannot break the
            // bridge again.
            Destroy(joint);
            joint = null;
        }
    }

    public void BridgeBroken(){
        if(joint){
            // Planks that still have a joint lose their motor when the bridge breaks.
            joint.useMotor = false;
        }
    }
}
