using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Relays 2D physics callbacks to inspector-assigned UnityEvents. First and Last events mark the
/// overlap count moving from zero to one and from one back to zero.
/// </summary>
public class PhysicsEvents : MonoBehaviour {
    [Range(0,31)]
    public byte[] LayerBlackList;
    private uint layerMask = uint.MaxValue;

    public UnityEvent CollisionEnter2D;
    public UnityEvent CollisionStay2D;
    public UnityEvent CollisionExit2D;
    public UnityEvent FirstCollisionEnter2D;
    public UnityEvent LastCollisionExit2D;

    public UnityEvent TriggerEnter2D;
    public UnityEvent TriggerStay2D;
    public UnityEvent TriggerExit2D;
    public UnityEvent FirstTriggerEnter2D;
    public UnityEvent LastTriggerExit2D;

    private int collisionCount2D;
    private int triggerCount2D;

    private void Start () {
        foreach (byte layer in LayerBlackList) {
            // Masking with 31 keeps the shift in range, so an entry of 33 clears layer 1.
            layerMask &= ~(uint)(1<<(layer&31));
        }
    }

    private void OnCollisionEnter2D (Collision2D collision) {
        if(!CheckLayer(collision)) return;
        CollisionEnter2D.Invoke();

        // Checked before incrementing, so only the first of overlapping contacts fires it.
        if(collisionCount2D == 0){
            FirstCollisionEnter2D.Invoke();
        }
        ++collisionCount2D;
    }

    private void OnCollisionStay2D (Collision2D collision) {
        if(!CheckLayer(collision)) return;
        CollisionStay2D.Invoke();
    }

    private void OnCollisionExit2D (Collision2D collision) {
        if(!CheckLayer(collision)) return;
        CollisionExit2D.Invoke();

        --collisionCount2D;
        // Fires only when the count returns to exactly zero.
        if(collisionCount2D == 0){
            LastCollisionExit2D.Invoke();
        }
    }

    private void OnTriggerEnter2D (Collider2D collision) {
        if(!CheckLayer(collision)) return;
        TriggerEnter2D.Invoke();

        if(triggerCount2D == 0){
            FirstTriggerEnter2D.Invoke();
        }
        ++triggerCount2D;
    }

    private void OnTriggerStay2D (Collider2D collision) {
        if(!CheckLayer(collision)) return;
        TriggerStay2D.Invoke();
    }

    private void OnTriggerExit2D (Collider2D collision) {
        if(!CheckLayer(collision)) return;
        TriggerExit2D.Invoke();

        --triggerCount2D;
        if(triggerCount2D == 0){
            LastTriggerExit2D.Invoke();
        }
    }

    /// <summary>
    /// Checks the layer of the specified collision against the LayerBlackList.
    /// </summary>
    /// <returns><c>true</c> if the layer is allowed; otherwise, <c>false</c>.</returns>
    /// <param name="collision">Collision.</param>
    private bool CheckLayer(Collision2D collision){
        return CheckLayer(collision.gameObject.layer);
    }

    /// <summary>
    /// Checks the layer of the specified Collider against the LayerBlackList.
    /// </summary>
    /// <returns><c>true</c> if the layer is allowed; otherwise, <c>false</c>.</returns>
    /// <param name="collider">Collider.</param>
    private bool CheckLayer(Collider2D collider){
        return CheckLayer(collider.gameObject.layer);
    }

    /// <summary>
    /// Checks against the LayerBlackList.
    /// </summary>
    /// <returns><c>true</c> if the layer is allowed; otherwise, <c>false</c>.</returns>
    /// <param name="layer">Layer.</param>
    private bool CheckLayer(int layer){
        // A layer passes while its bit is still set; an empty blacklist lets every layer through.
        return (((1 << layer) & (long)layerMask) > 0);
    }
}
