/*
 * Holds the sprites for one sled skin; UpdateSkin loads it and applies it.
 */
using UnityEngine;

public class SledSkinPrefab : MonoBehaviour
{
    public Sprite ChasisSprite;
    public Sprite SkiSprite;
    public Sprite TrackSprite;
    public Sprite ShortArmSprite;
    public Sprite LongArmSprite;
    public Sprite PistonSprite;
    public Sprite SpringSprite;
}
