/*
 * Keeps one Aragog instance, made by the static constructor, which adds a hidden GameObject whose
 * AragogBehaviour survives scene loads. That behaviour turns Unity application messages into the
 * pause, resume, focus, unfocus and shutdown events. Pause and shutdown handlers can carry an
 * integer priority: priority 0 goes on the event itself, any other into a SortedList, and Invoke
 * runs the list around the event. Native code and SimulateHandleURL reach the behaviour by method
 * name: NativeCallback sends JSON messages to callbacks registered under a name, and HandleURL
 * records and announces launch URLs.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Rebar.Util
{
	// Because why go to all that trouble to metally describe a main thread function with the Invoker when you can just
	// do this.
	public class Aragog
	{
		private class AragogBehaviour : MonoBehaviour
		{
			private void Awake()
			{
				DontDestroyOnLoad( gameObject );
			}

			private void OnApplicationPause( bool pauseStatus )
			{
				if ( pauseStatus )
				{
					// Only pause and shutdown have prioritized lists; the other states fire their
					// events directly.
					Invoke( Instance.OnPause, Instance.onPauseActions );
				}
				else
				{
					Invoke( Instance.OnResume );
				}
			}

			private void OnApplicationFocus( bool focusStatus )
			{
				if ( focusStatus )
				{
					Invoke( Instance.OnFocus );
				}
				else
				{
					Invoke( Instance.OnUnfocus );
				}
			}

			private void OnApplicationQuit()
			{
				Invoke( Instance.OnShutdown, instance.onShutdownActions );
			}

			// Runs the prioritized actions in order of priority, with the default action running before the first
			// positive priority.
			private static void Invoke( Action action, SortedList prioritizedActions = null )
			{
				// For example, keys -5, 3 and 10 run as -5, then the event, then 3, then 10; if
				// every key is negative, the event runs last.
				if ( prioritizedActions != null )
				{
					bool defaultInvoked = false;
					for ( int i = 0; i < prioritizedActions.Count; i++ )
					{
						int priority = (int)prioritizedActions.GetKey( i );
						if ( !defaultInvoked && priority > 0 )
						{
							defaultInvoked = true;
							if ( action != null )
							{
								action();
							}
						}

						// Each entry holds a combined delegate, so one entry can call several
						// handlers registered with the same priority.
						Action prioritizedAction = (Action)prioritizedActions.GetByIndex( i );
						if ( prioritizedAction != null )
						{
							prioritizedAction();
						}
					}

					if ( !defaultInvoked && action != null )
					{
						action();
					}
				}
				else if ( action != null )
				{
					action();
				}
			}

			private void NativeCallback( string jsonStr )
			{

				// Parsing is skipped when no callback dictionary exists, since ForAllCallbacks
				// drops dictionaries once they are empty.
				if ( Aragog.Instance.Callbacks != null || Aragog.Instance.OneShotCallbacks != null )
				{
					JSONObject json = JSONObject.Parse( jsonStr );
					Dictionary<string, object> JSONDict = null;
					Dictionary<string, object> userData = null;
					string message;

					if ( json != null )
					{
						JSONDict = json.ToDictionary();
						message = JSONDict.Get( "message", string.Empty );
						userData = JSONDict.Get( "userData", userData );
					}
					else
					{
						return;
					}

					// The handler registered under the message name in either dictionary receives
					// userData, and a one-shot entry is removed after its first call. JSON that
					// fails to parse has already returned above without calling anything.
					Aragog.Instance.ForAllCallbacks( ( dict ) =>
					{
						Action<Dictionary<string, object>> callbacks = dict.Get( message, default( Action<Dictionary<string, object>> ) );
						if ( callbacks != null )
						{
							callbacks( userData );
							if ( dict == Aragog.Instance.OneShotCallbacks )
							{
								dict.Remove( message );
							}
						}
					} );
				}
			}

			private void HandleURL( string url )
			{
				// Native code sends an empty string and leaves the URL in the Java static;
				// SimulateHandleURL sends the URL itself.
				string lastHandledURL = string.IsNullOrEmpty( url ) ? GetLastHandledURL() : url;
				if ( lastHandledURL != null )
				{
					Debug.Log( "HandleURL(" + lastHandledURL + ")" );
					// Stored before the event fires, so handlers and later readers see the same
					// URL.
					Aragog.instance.LastHandledURL = lastHandledURL;
					if ( Aragog.instance.OnHandleURL != null )
					{
						Aragog.instance.OnHandleURL( lastHandledURL );
					}
				}
			}
		}

		/// <summary>
		/// Created in the static constructor, so the GameObject exists from the first use of
		/// Aragog.
		/// </summary>
		private static readonly Aragog instance;
		private AragogBehaviour behaviour;

		/// <summary>
		/// At first this is the URL that launched the app, read from the Java bridge during
		/// construction.
		/// </summary>
		public string LastHandledURL;

		// Methods to invoke when various states occur
		public event Action OnPause;
		public event Action OnResume;
		public event Action OnFocus;
		public event Action OnUnfocus;
		public event Action OnShutdown;
		public event Action<string> OnHandleURL;

		/// <summary>
		/// Keyed by priority; each value is an Action delegate, possibly combined.
		/// </summary>
		private SortedList onShutdownActions = new SortedList();
		private SortedList onPauseActions = new SortedList();

		static Aragog()
		{
			instance = new Aragog();
		}

		private Aragog()
		{
			InitializeAragogBehaviour();
		}

		private void InitializeAragogBehaviour()
		{
			behaviour = new GameObject( "Aragog" ).AddComponent<AragogBehaviour>();
			LastHandledURL = GetLastHandledURL();
		}

		private static string GetLastHandledURL()
		{
			string result;
			using ( AndroidJavaClass launchFromURL = new AndroidJavaClass( "com.valdarel.unityjavabridge.LaunchFromURL" ) )
			{
				result = launchFromURL.GetStatic<string>( "launchURL" );
			}
			return result;
		}

		public static Aragog Instance
		{
			get
			{
				return instance;
			}
		}

		public void RunOnPause( Action action, int priority = 0 )
		{
			AddPrioritizedRun( action, onPauseActions, ref OnPause, priority );
		}

		public void RemoveRunOnPause( Action action, int priority = 0 )
		{
			RemovePrioritizedRun( action, onPauseActions, ref OnPause, priority );
		}

		public void RunOnShutdown( Action action, int priority = 0 )
		{
			AddPrioritizedRun( action, onShutdownActions, ref OnShutdown, priority );
		}

		public void RemoveRunOnShutdown( Action action, int priority = 0 )
		{
			RemovePrioritizedRun( action, onShutdownActions, ref OnShutdown, priority );
		}

		private static void AddPrioritizedRun( Action action, SortedList list, ref Action defaultAction, int priority )
		{
			// Priority 0 is never stored in the list, which is why Invoke treats the bare event as
			// the zero slot.
			if ( priority == 0 )
			{
				defaultAction += action;
			}
			else if ( list.ContainsKey( priority ) )
			{
				// Appends to the delegate already stored for this priority, so earlier handlers
				// still run first.
				Action a = (Action)list[priority];
				if ( a == null )
				{
					a = action;
				}
				else
				{
					a += action;
				}
				list[priority] = a;
			}
			else
			{
				list[priority] = action;
			}
		}

		private static void RemovePrioritizedRun( Action action, SortedList list, ref Action defaultAction, int priority )
		{
			if ( priority == 0 )
			{
				defaultAction -= action;
			}
			// Removal takes away one matching handler. A priority that becomes empty stays in the
			// list with a null value, which Invoke skips.
			if ( list.ContainsKey( priority ) )
			{
				Action a = (Action)list[priority];
				if ( a != null )
				{
					a -= action;
					list[priority] = a;
				}
			}
		}

		public void SimulateHandleURL( string url )
		{
			// Goes through Unity's SendMessage, so the URL takes the same HandleURL path as a
			// native launch.
			behaviour.SendMessage( "HandleURL", url );
		}
		
		#region Advertising with Aragog

		public string RegisterOneShotCallback( Action<Dictionary<string, object>> callback )
		{
			return RegisterUniqueCallback( callback, true );
		}

		public string RegisterUniqueCallback( Action<Dictionary<string, object>> callback, bool oneShot = false )
		{
			string methodName;
			Dictionary<string, Action<Dictionary<string, object>>> dict = GetCallbackDictionary( oneShot );

			// Draws GUIDs until one is unused in that dictionary; the returned name is the key
			// NativeCallback matches against the JSON message field.
			do
			{
				methodName = Guid.NewGuid().ToString();
			} while ( dict.ContainsKey( methodName ) );

			dict[methodName] = callback;
			return methodName;
		}

		public void RegisterCallback( string methodName, Action<Dictionary<string, object>> callback, bool oneShot = false )
		{
			Dictionary<string, Action<Dictionary<string, object>>> dict = GetCallbackDictionary( oneShot );

			Action<Dictionary<string, object>> newCallback = dict.Get( methodName, default( Action<Dictionary<string, object>> ) );
			// Delegate.Combine puts the new callback ahead of those already registered under the
			// same name; when either side is null, the other is returned.
			Delegate call = Delegate.Combine( callback, newCallback );
			dict[methodName] = (Action<Dictionary<string, object>>)call;
		}

		public void UnregisterCallback( string methodName, Action<Dictionary<string, object>> callback )
		{
			// Removes the callback from both the persistent and the one-shot dictionary, and
			// deletes the name once nothing is left under it.
			ForAllCallbacks( ( Dictionary<string, Action<Dictionary<string, object>>> dict )=>
			{
				Action<Dictionary<string, object>> call = dict.Get( methodName, default( Action<Dictionary<string, object>> ) );
				call -= callback;
				if ( call == null || call.GetInvocationList().Length == 0 )
				{
					dict.Remove( methodName );
				}
				else
				{
					dict[methodName] = call;
				}
			} );
		}

		/// <summary>
		/// Both dictionaries are created on demand by GetCallbackDictionary and set back to null
		/// here once they are empty.
		/// </summary>
		private void ForAllCallbacks( Action<Dictionary<string, Action<Dictionary<string, object>>>> action )
		{
			if ( Callbacks != null )
			{
				action( Callbacks );
				if ( Callbacks.Count == 0 )
				{
					Callbacks = null;
				}
			}
			if ( OneShotCallbacks != null )
			{
				action( OneShotCallbacks );
				if ( OneShotCallbacks.Count == 0 )
				{
					OneShotCallbacks = null;
				}

			}
		}

		private Dictionary<string, Action<Dictionary<string, object>>> GetCallbackDictionary( bool oneShot )
		{
			Dictionary<string, Action<Dictionary<string, object>>> dict;
			if ( oneShot )
			{
				dict = OneShotCallbacks;
			}
			else
			{
				dict = Callbacks;
			}

			if ( dict == null )
			{
				dict = new Dictionary<string, Action<Dictionary<string, object>>>();
				if ( oneShot )
				{
					OneShotCallbacks = dict;
				}
				else
				{
					Callbacks = dict;
				}
			}

			return dict;
		}

		private Dictionary<string, Action<Dictionary<string, object>>> Callbacks;
		private Dictionary<string, Action<Dictionary<string, object>>> OneShotCallbacks;
		#endregion
	}
}
