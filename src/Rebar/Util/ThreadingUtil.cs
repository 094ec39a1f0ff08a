using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

using UnityEngine;

namespace Rebar.Util
{
	/// <summary>
	/// Runs work on Unity's main thread (from any thread), later on the main thread (actions and
	/// coroutines, cancellable by receipt), or on a background thread. Created on first use, which
	/// must be on the main thread, and kept across scene loads.
	/// </summary>
	public class ThreadingUtil : MonoBehaviour
	{
		private class QueuedAction
		{
			public Action Action;
			public long DueMillis;
		}

		private class RunLaterReceipt
		{
			public volatile bool Cancelled;
			public Coroutine Coroutine;
		}

		private static ThreadingUtil instance;
		private static int mainThreadId = -1;
		private static readonly Stopwatch clock = Stopwatch.StartNew();

		private readonly List<QueuedAction> mainThreadQueue = new List<QueuedAction>();
		private readonly object queueLock = new object();

		public static ThreadingUtil Instance
		{
			get
			{
				if ( instance == null )
				{
					mainThreadId = Thread.CurrentThread.ManagedThreadId;
					GameObject go = new GameObject( "ThreadingUtil" );
					DontDestroyOnLoad( go );
					instance = go.AddComponent<ThreadingUtil>();
				}
				return instance;
			}
		}

		public bool IsMainThread
		{
			get { return Thread.CurrentThread.ManagedThreadId == mainThreadId; }
		}

		private void Awake()
		{
			mainThreadId = Thread.CurrentThread.ManagedThreadId;
		}

		private void Update()
		{
			mainThreadId = Thread.CurrentThread.ManagedThreadId;

			List<QueuedAction> due = new List<QueuedAction>();
			long now = clock.ElapsedMilliseconds;
			lock ( queueLock )
			{
				for ( int i = 0; i < mainThreadQueue.Count; i++ )
				{
					if ( mainThreadQueue[i].DueMillis <= now )
					{
						due.Add( mainThreadQueue[i] );
						mainThreadQueue.RemoveAt( i-- );
					}
				}
			}

			foreach ( QueuedAction queued in due )
			{
				try
				{
					queued.Action();
				}
				catch ( Exception e )
				{
					UnityEngine.Debug.LogException( e );
				}
			}
		}

		/// <summary>
		/// Queues action for the main thread's next frame once delay seconds (real time) have passed.
		/// Safe to call from any thread.
		/// </summary>
		public void RunOnUnityMainThread( Action action, float delay = 0f )
		{
			QueuedAction queued = new QueuedAction { Action = action, DueMillis = clock.ElapsedMilliseconds + (long)( delay * 1000 ) };
			lock ( queueLock )
			{
				mainThreadQueue.Add( queued );
			}
		}

		/// <summary>
		/// Runs action on the main thread after delay seconds of game time (at the earliest the next
		/// frame). The receipt cancels it through CancelRunLater.
		/// </summary>
		public object RunLater( Action action, float delay = 0f )
		{
			return RunLater( RunAction( action ), delay );
		}

		/// <summary>
		/// Starts routine as a coroutine on this object after delay seconds of game time (at the
		/// earliest the next frame). The receipt stops it through CancelRunLater.
		/// </summary>
		public object RunLater( IEnumerator routine, float delay = 0f )
		{
			RunLaterReceipt receipt = new RunLaterReceipt();
			if ( IsMainThread )
			{
				receipt.Coroutine = StartCoroutine( DelayThenRun( receipt, routine, delay ) );
			}
			else
			{
				RunOnUnityMainThread( () =>
				{
					if ( !receipt.Cancelled )
					{
						receipt.Coroutine = StartCoroutine( DelayThenRun( receipt, routine, delay ) );
					}
				} );
			}
			return receipt;
		}

		public void CancelRunLater( object receipt )
		{
			RunLaterReceipt runLaterReceipt = receipt as RunLaterReceipt;
			if ( runLaterReceipt == null )
			{
				return;
			}
			runLaterReceipt.Cancelled = true;
			if ( runLaterReceipt.Coroutine != null && IsMainThread )
			{
				StopCoroutine( runLaterReceipt.Coroutine );
			}
		}

		/// <summary>
		/// Runs action on a thread-pool thread after delay seconds (real time). An exception is logged.
		/// </summary>
		public void RunOnBackgroundThread( Action action, float delay = 0f )
		{
			Task.Run( async () =>
			{
				if ( delay > 0 )
				{
					await Task.Delay( TimeSpan.FromSeconds( delay ) );
				}
				try
				{
					action();
				}
				catch ( Exception e )
				{
					UnityEngine.Debug.LogException( e );
				}
			} );
		}

		private static IEnumerator RunAction( Action action )
		{
			action();
			yield break;
		}

		private static IEnumerator DelayThenRun( RunLaterReceipt receipt, IEnumerator routine, float delay )
		{
			if ( delay > 0 )
			{
				yield return new WaitForSeconds( delay );
			}
			else
			{
				yield return null;
			}
			if ( !receipt.Cancelled )
			{
				yield return routine;
			}
		}
	}
}
