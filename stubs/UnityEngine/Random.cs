// The engine stand-in: a plain replacement for Unity's Random.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_Random = new System.Random();

		public static void InitState(int seed) { s_Random = new System.Random(seed); }

		public static int seed { set { InitState(value); } }

		public static float value { get { return (float)s_Random.NextDouble(); } }

		// Inclusive of both ends for floats, exclusive of max for ints, as in Unity.
		public static float Range(float min, float max) { return min + (float)s_Random.NextDouble() * (max - min); }

		public static int Range(int min, int max) { return max <= min ? min : s_Random.Next(min, max); }

		public static Vector2 insideUnitCircle
		{
			get
			{
				float a = Range(0f, Mathf.PI * 2f), r = Mathf.Sqrt(value);
				return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
			}
		}
	}
}
