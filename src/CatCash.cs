using UnityEngine;
using Rebar.Util;

public class CatCash : OneTimeCollectible
{
    public const string CatCashCollectedNotification = 
        "CatCashCollectedNotification";

    public bool SuperCoin;

    private static readonly SoundEffect[] effects =
        new SoundEffect[] 
        {
            SoundEffect.GameplayCollectCoin1, 
            SoundEffect.GameplayCollectCoin2, 
            SoundEffect.GameplayCollectCoin3, 
            SoundEffect.GameplayCollectCoin4
        };

    // Clients can observe this notification to learn when a cash has
    // been collected.
    protected override string CollectedNotification
    {
        get { return CatCashCollectedNotification; }
    }

    protected override OneTimeCollectibleController controllerInstance
    {
        get
        {
            return CatCashController.Instance;
        }
    }

    /// <summary>
    /// Each ShouldBeActive call uses one draw from the controller's chunk random, so StartChunk
    /// must run before coins wake, and they must wake in a fixed order.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        CatCashController controller = (CatCashController)controllerInstance;

        // Have to use SetActive, because this prevents the base object
        // from accidentally starting.
        gameObject.SetActive(controller.ShouldBeActive(index));
        SuperCoin = controller.ShouldBeSuperCoin(index);
    }

    private void Start()
    {
        if (SuperCoin)
        {
            // Super coins are drawn at double scale.
            transform.localScale = Vector3.one * 2;
        }
    }

    /// <summary>
    /// Needs a CircleCollider2D, which is disabled so the coin cannot be hit again during the
    /// animation, and a child Animator with a "Collected" trigger.
    /// </summary>
    protected override void Collected(bool alreadyWasCollected)
    {
        // Disable the collider.
        GetComponent<CircleCollider2D>().enabled = false;

        // There is a fun animation to be triggered.
        GetComponentInChildren<Animator>().SetTrigger("Collected");

        // One of the four coin sounds is picked at random.
        SoundManager.PlaySound(CollectionUtil.RandomElement<SoundEffect>(effects));
    }
}
