/*
 * Destroys a target object, or its own GameObject when none is set, either on request or after a
 * delay run through ThreadingUtil. The pending delayed call is cancelled when this component is
 * destroyed.
 */
using Rebar.Util;
using UnityEngine;

public class Destroyer : MonoBehaviour
{
    public GameObject Target;
    private object receipt;

    public bool AutoDestroyOnStart;
    public float AutoDestructionDelay;
    
    void Start()
    {
        if (AutoDestroyOnStart)
        {
            DestroyTargetAfterDelay(AutoDestructionDelay);
        }
    }

    public void DestroyTarget()
    {
        if (Target == null)
        {
            Target = gameObject;
        }
        if (Target)
        {
            Destroy(Target);
        }
    }

    void OnDestroy()
    {
        ThreadingUtil.Instance.CancelRunLater(receipt);
    }

    public void DestroyTargetAfterDelay(float seconds)
    {
        receipt = ThreadingUtil.Instance.RunLater(DestroyTarget, seconds);
    }
}
