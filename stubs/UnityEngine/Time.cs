// The engine stand-in: a plain replacement for Unity's Time. The Engine's frame loop advances it;
// no clock is read: time moves only by the frames that the host or a test runs.
namespace UnityEngine
{
	public static class Time
	{
		internal static float s_Time, s_DeltaTime, s_UnscaledTime, s_UnscaledDeltaTime, s_RealTime, s_FixedTime, s_LevelLoadTime;
		internal static bool s_InFixedStep;
		internal static int s_FrameCount;
		static float s_TimeScale = 1f;

		public static float time { get { return s_InFixedStep ? s_FixedTime : s_Time; } }
		public static float deltaTime { get { return s_InFixedStep ? fixedDeltaTime : s_DeltaTime; } }
		public static float unscaledTime { get { return s_UnscaledTime; } }
		public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
		public static float realtimeSinceStartup { get { return s_RealTime; } }
		public static float fixedTime { get { return s_FixedTime; } }
		public static float timeSinceLevelLoad { get { return s_Time - s_LevelLoadTime; } }
		public static int frameCount { get { return s_FrameCount; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}

		internal static void Reset()
		{
			s_Time = s_DeltaTime = s_UnscaledTime = s_UnscaledDeltaTime = s_RealTime = s_FixedTime = s_LevelLoadTime = 0f;
			s_FrameCount = 0;
			s_TimeScale = 1f;
			s_InFixedStep = false;
			fixedDeltaTime = 0.02f;
			maximumDeltaTime = 0.3333333f;
		}

		internal static void Advance(float dt)
		{
			s_FrameCount++;
			s_UnscaledDeltaTime = dt;
			s_UnscaledTime += dt;
			// This advances by the frame's dt rather than by a clock as in Unity, so it does not
			// change within a frame.
			s_RealTime += dt;
			s_DeltaTime = System.Math.Min(dt, maximumDeltaTime) * s_TimeScale;
			s_Time += s_DeltaTime;
		}
	}
}
