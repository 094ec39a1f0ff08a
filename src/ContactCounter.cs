/*
 * Counts 2D collision and trigger callbacks per physics material name and writes the counts into a
 * dictionary it shares with a ContactTextureSoundPlayer, which uses them to weight its surface
 * sounds. FixedUpdate clears the counts, so they hold only the contacts reported since the last
 * fixed step.
 */
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

public class ContactCounter : MonoBehaviour
{

    public ContactTextureSoundPlayer TextureSoundPlayer;
    protected Dictionary<string, int> counts;

    protected virtual void Start()
    {
        if (TextureSoundPlayer == null)
        {
            TextureSoundPlayer = GetComponent<ContactTextureSoundPlayer>();
        }

        // The player's dictionary is reused by reference. If the player has none yet, the one
        // created here is handed back, so both sides read and write the same object.
        counts = TextureSoundPlayer.BaseContactCounts;
        if (counts == null)
        {
            counts = new Dictionary<string, int>();
            TextureSoundPlayer.BaseContactCounts = counts;
        }
    }

    void FixedUpdate()
    {
        counts.Clear();
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        Touched(collision.collider.sharedMaterial);
    }

    void OnCollisionStay2D(Collision2D collision)
    {
        Touched(collision.collider.sharedMaterial);
    }

    void OnCollisionExit2D(Collision2D collision)
    {
        Touched(collision.collider.sharedMaterial);
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        Touched(collider.sharedMaterial);
    }

    void OnTriggerStay2D(Collider2D collider)
    {
        Touched(collider.sharedMaterial);
    }

    void OnTriggerExit2D(Collider2D collider)
    {
        Touched(collider.sharedMaterial);
    }

    /// <summary>
    /// Colliders without a shared material are not counted. Two contacts with the same material in
    /// one step give a count of 2.
    /// </summary>
    public void Touched(PhysicsMaterial2D material)
    {
        if (material != null)
        {
            string name = material.name;
            int currentCount;
            counts.TryGetValue(name, out currentCount);
            counts[name] = currentCount + 1;
        }
    }
}
