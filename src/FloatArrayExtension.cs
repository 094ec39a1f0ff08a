/*
 * Reads by index, clamping to the array's ends, with a default when empty.
 */
using UnityEngine;

internal static class FloatArrayExtension {
	public static float GetSafe(this float[] array, int index, float defaultValue = 0) {
		if(array == null || array.Length == 0) {
			return defaultValue;
		}
		
		return array[Mathf.Clamp(index, 0, array.Length - 1)];
	}
}
