/*
 * Switches on a 2D hinge motor when a body on layer 8 enters this trigger faster than
 * SpeedThreshold. Once that happens, Triggered stays true for good, and FailedToAvoid reports it.
 */
using UnityEngine;

public class MotorTrigger : MonoBehaviour, IFailableAvoidable {

    public HingeJoint2D Motor;
    public MotorTriggerSFX Sound;
    private bool soundPlayed;
    
    public float SpeedThreshold;
    
    public bool Triggered { get; private set;}

    private void OnTriggerEnter2D(Collider2D collider) {
        if(collider.gameObject.layer == 8){
            // Only speed is compared, not direction, and the test is strict, so a body moving at
            // exactly SpeedThreshold does not trigger.
            if(collider.attachedRigidbody.velocity.magnitude > SpeedThreshold){
                Triggered = true;
                TriggerMotor();
            }
        }
    }

    public virtual void TriggerMotor(){
        Motor.useMotor = true;
        // soundPlayed latches, so this branch runs at most once per instance however often the
        // motor is triggered.
        if(Sound != MotorTriggerSFX.None && !soundPlayed){
            soundPlayed = true;
        }
    }

    public bool FailedToAvoid { get { return Triggered;} }

    public enum MotorTriggerSFX{
        None,
        SpringyTreeTrap,
    }
}
