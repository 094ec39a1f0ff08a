// The engine stand-in: a plain replacement for Unity's Input. There is no device: keys and touches
// are those the host or a test gives with Engine.KeyUp / Engine.Touches; they last one frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		internal static readonly HashSet<KeyCode> s_KeysUp = new HashSet<KeyCode>();
		internal static Touch[] s_Touches = new Touch[0];

		public static bool GetKeyUp(KeyCode key) { return s_KeysUp.Contains(key); }
		public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }
		public static int touchCount { get { return s_Touches.Length; } }

		internal static void Clear()
		{
			s_KeysUp.Clear();
			s_Touches = new Touch[0];
		}
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum TouchPhase
	{
		Began = 0,
		Ended = 3,
		Canceled = 4
	}

	public enum KeyCode
	{
		None = 0,
		Return = 13,
		Escape = 27,
		Space = 32
	}
}
