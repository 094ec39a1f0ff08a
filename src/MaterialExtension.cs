/*
 * Turns null or zero-ID materials into null for ?? fallbacks.
 */
using UnityEngine;

internal static class MaterialExtension {
	
	public static Material NullIfNone(this Material material) {
		if(material == null || material.GetInstanceID() == 0) {
			return null;
		}
		return material;
	}
}
