/*
 * Holds a decoration's activation flags: GameObject is active only while OnScreen is true and
 * Disabled is false, recomputed when either is set, while NearSled switches the EnableWhenNearSled
 * collider directly.
 */
using UnityEngine;

public class DeactivatableDecoration : MonoBehaviour
{
    public Collider2D EnableWhenNearSled;
    public GameObject GameObject;
    public bool Disabled
    {
        get { return disabled; }
        set
        {
            disabled = value;
            UpdateGameObjectActive();
        }
    }

    public bool OnScreen
    {
        get { return onScreen; }
        set
        {
            onScreen = value;
            UpdateGameObjectActive();
        }
    }

    private void UpdateGameObjectActive()
    {
        GameObject.SetActive(!disabled && onScreen);
    }

    public bool NearSled
    {
        get { return nearSled; }
        set
        {
            nearSled = value;
            EnableWhenNearSled.enabled = value;
        }
    }

    private bool disabled;
    private bool onScreen;
    private bool nearSled;
}
