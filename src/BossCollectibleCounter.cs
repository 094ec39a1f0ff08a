/*
 * Shows the boss collectible count. It starts hidden, appears on the first collected notification
 * and pulses on later ones, each time showing LocalBossCollectibles.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar.Util;

public class BossCollectibleCounter : MonoBehaviour
{
    public GameSceneController GameController;

    public Text CollectedText;

    private Animator Animator;

    private bool activated;

    private void Awake()
    {
        NotificationCenter.DefaultCenter.AddObserver(
            Collected, 
            BossCollectible.CollectedNotification);
        Animator = GetComponent<Animator>();
        // The observer is registered before the object hides itself, and Collected is what
        // activates it again.
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // Unregisters so the notification center no longer calls into a destroyed object.
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    private void Collected(Notification note)
    {
        if (!activated)
        { 
            gameObject.SetActive(true);
            activated = true;
        } 
        else
        { 
            Animator.SetTrigger("Pulse");
        }
        CollectedText.text = GameController.SaveGame.Stats.
            LocalBossCollectibles.ToString();
    }

}
