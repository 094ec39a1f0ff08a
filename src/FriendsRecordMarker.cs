/*
 * Holds the avatar sprite and text label references for a marker, with no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendsRecordMarker : MonoBehaviour
{
    public SpriteRenderer Avatar;
    public Text Label;
}
