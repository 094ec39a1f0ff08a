/*
 * Applies a layer or renderer sorting setting to a GameObject and all its descendants. Each method
 * passes true to GetComponentsInChildren, so inactive children are included, and the object itself
 * is included too.
 */
using UnityEngine;

public static class GameObjectExtensions {

    public static void SetLayerRecursively(this GameObject obj, int layer) {
        foreach (var child in obj.GetComponentsInChildren<Transform>(true)) {
            child.gameObject.layer = layer;
        }
    }

    public static void SetSortingLayerRecursively(this GameObject obj, string layerName) {
        foreach (var child in obj.GetComponentsInChildren<Renderer>(true)) {
            child.sortingLayerName = layerName;
        }
    }

    public static void SetSortingLayerRecursively(this GameObject obj, int layerID) {
        foreach (var child in obj.GetComponentsInChildren<Renderer>(true)) {
            child.sortingLayerID = layerID;
        }
    }

    /// <summary>
    /// Adds the adjustment rather than assigning it, so renderers keep their relative order; for
    /// example, orders 1 and 3 adjusted by 10 become 11 and 13.
    /// </summary>
    public static void AdjustSortingOrderRecursively(this GameObject obj, int adjustment) {
        foreach (var child in obj.GetComponentsInChildren<Renderer>(true)) {
            child.sortingOrder += adjustment;
        }
    }

}
