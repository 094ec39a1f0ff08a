// The engine stand-in: a plain replacement for Unity's Random.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_Random = new System.Random();

		// Inclusive of both ends for floats, exclusive of max for ints, as in Unity.
		public static float Range(float min, float max) { return min + (float)s_Random.NextDouble() * (max - min); }

		public static int Range(int min, int max) { return max <= min ? min : s_Random.Next(min, max); }
	}
}
