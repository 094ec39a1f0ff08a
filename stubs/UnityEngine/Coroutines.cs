// The engine stand-in: plain replacements for Unity's coroutine and yield instruction types.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	// A running coroutine: a stack of enumerators (nested IEnumerators run inside it).
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Wait;
		internal float m_WaitUntil;
		internal int m_WaitFrame;
		internal bool m_Done;

		internal Coroutine() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	// An operation that finishes later; a coroutine yielding it waits until isDone.
	// Other parts of the stand-in finish it with Complete() or give a poll that answers when it is done.
	public class AsyncOperation : YieldInstruction
	{
		bool m_IsDone;
		internal Func<bool> m_Poll;

		public bool isDone
		{
			get
			{
				if (!m_IsDone && m_Poll != null && m_Poll()) Complete();
				return m_IsDone;
			}
		}

		public bool allowSceneActivation { get; set; } = true;

		internal void Complete() { m_IsDone = true; }
	}
}
