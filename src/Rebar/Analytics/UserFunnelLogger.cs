/*
 * Sends new-user funnel events once per install, in a fixed order, and remembers what was sent in
 * a file under the persistent data path. Events reported before SetUserFunnelOrder supplies the
 * order are queued and replayed afterwards. Activating an event also sends every earlier unsent
 * step, marked as automatic, and once the order runs out, or ExitFunnel is called, the file is
 * reduced to a completion token and later calls do nothing. Writing the file waits until analytics
 * is initialized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rebar.Util;
using UnityEngine;

namespace Rebar.Analytics
{
	public static class UserFunnelLogger
	{
		const string AppLaunchedEvent = "App Launched";
		const string FunnelFile = "sentFunnel.txt";
		const string CompleteToken = "--complete";

		/// <summary>
		/// Keeps funnel step names in their declared order, together with optional per-step
		/// parameters; it is built with collection-initializer syntax through the Add overloads.
		/// </summary>
		public class UserFunnelOrder : IEnumerable<string>
		{
			List<string> Order = new List<string>();
			Dictionary<string, EventParameters> Map = new Dictionary<string, EventParameters>();

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return Order.GetEnumerator();
			}

			public void Add(string funnelName)
			{
				Add(funnelName, null);
			}

			public void Add(string funnelName, EventParameters parameters)
			{
				Order.Add(funnelName);
				Map[funnelName] = parameters;
			}

			public bool ContainsKey(string key)
			{
				return Map.ContainsKey(key);
			}

			public EventParameters this[string key]
			{
				get
				{
					return Map[key];
				}
			}

			public IEnumerator<string> GetEnumerator()
			{
				return Order.GetEnumerator();
			}

			/// <summary>
			/// Removes the next step from both the order list and the parameter map, returning it
			/// with its parameters (null if none were given).
			/// </summary>
			public KeyValuePair<string, EventParameters> Dequeue()
			{
				var name = Order.Dequeue();
				var parameters = Map[name];
				Map.Remove(name);
				return new KeyValuePair<string, EventParameters>(name, parameters);
			}

			public int Count
			{
				get
				{
					return Order.Count;
				}
			}
		}

		/// <summary>
		/// Null until SetUserFunnelOrder runs; while null, activated events go to UnknownEvents
		/// instead of being sent.
		/// </summary>
		static UserFunnelOrder EventOrder;
		static List<string> UnknownEvents;

		static List<string> SentEvents;
		/// <summary>
		/// Set once the funnel is finished; it blocks further activations and makes SaveSentEvents
		/// write only the completion token.
		/// </summary>
		static bool Complete;

		static UserFunnelLogger()
		{
			if (AnalyticsManager.GetState() == AnalyticsState.Uninitialized)
			{
				// If analytics is not ready yet, saving is deferred until the
				// "AnalyticsInitialized" notification arrives.
				NotificationCenter.DefaultCenter.AddObserver(AnalyticsInitialized, "AnalyticsInitialized", null, false);
			}
		}

		static void AnalyticsInitialized(Notification note)
		{
			NotificationCenter.DefaultCenter.RemoveObserver(typeof(UserFunnelLogger), "AnalyticsInitialized", null);
			SaveSentEvents();
		}

		static string FunnelPath
		{
			get
			{
				return Path.Combine(ApplicationUtils.PersistentDataPath, FunnelFile);
			}
		}

		static void SaveSentEvents()
		{
			// Nothing is written before analytics is initialized or before any sent list exists;
			// the notification handler saves once it is ready.
			if (AnalyticsManager.GetState() == AnalyticsState.Uninitialized || SentEvents == null)
				return;

			try
			{
				if (Complete)
				{
					File.WriteAllText(FunnelPath, CompleteToken);
				}
				else
				{
					File.WriteAllLines(FunnelPath, SentEvents.ToArray());
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		static void LoadSentEvents()
		{
			if (SentEvents == null)
			{
				string path = FunnelPath;
				if (File.Exists(path))
				{
					try
					{
						// One event name per line, matching the format SaveSentEvents writes; a
						// read failure falls back to an empty list.
						SentEvents = File.ReadAllLines(path).ToList();
					}
					catch (Exception ex)
					{
						SentEvents = new List<string>();
						Debug.LogException(ex);
					}
					// A file holding only the completion token marks the funnel as done, e.g.
					// after ExitFunnel or after the last step was sent.
					Complete = SentEvents.Count == 1 && SentEvents[0] == CompleteToken;
				}
				else
				{
					SentEvents = new List<string>();
				}
			}
		}

		public static void SetUserFunnelOrder(UserFunnelOrder order)
		{
			EventOrder = order;
			// Loading here guarantees SentEvents is non-null before any queued or later event
			// reaches ActivateFunnelEvent.
			LoadSentEvents();

			if (!Complete && UnknownEvents != null)
			{
				Debug.Log("Sending previously queued funnel events");
				foreach (var evt in UnknownEvents)
				{
					ActivateFunnelEvent(evt);
				}
			}
			UnknownEvents = null;
		}

		public static void ExitFunnel()
		{
			LoadSentEvents();

			if (!Complete)
			{
				Complete = true;
				SendEvent("New User Flow Exited", null);
				SaveSentEvents();
			}
		}

		public static void ActivateFunnelEvent(string funnelEvent)
		{
			if (Complete)
				return;
			
			try
			{
				if (EventOrder == null)
				{
					if (UnknownEvents == null)
					{
						UnknownEvents = new List<string>();
					}
					UnknownEvents.Add(funnelEvent);
				}
				else
				{
					// Steps already sent, in this session or earlier ones, are ignored.
					if (SentEvents != null && SentEvents.Contains(funnelEvent))
						return;

					if (!EventOrder.ContainsKey(funnelEvent))
					{
						Debug.LogWarning("Tried to log invalid event " + funnelEvent + " during funnel");
						return;
					}

				    string name;
				    int autoCount = 0;

					// Sends every step up to and including the requested one; with order A, B, C
					// and nothing sent, activating C sends A (automatic 1), B (automatic 2), then
					// C with no automatic flag, leaving Count 0, so Complete becomes true.
					do
					{
					    var dequeueItem = EventOrder.Dequeue();
						// Already-sent steps are skipped; setting name to null keeps the loop
						// going, since the continue still checks the while condition.
						if (SentEvents.Contains(dequeueItem.Key)) // duplicate event - discard immediately
						{
							name = null;
							continue;
						}
						name = dequeueItem.Key;

						var parameters = dequeueItem.Value ?? DefaultParameters(name);

						if (name != funnelEvent)
						{
							++autoCount;
							parameters.Add("automatic", autoCount);
						}
						SendEvent(name, parameters);
					} while (name != funnelEvent);

					Complete = EventOrder.Count == 0; // if event order is finished we are done with this process
					SaveSentEvents();
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		static EventParameters DefaultParameters(string eventName)
		{
			return new EventParameters(AnalyticsTarget.UnityFacebook, eventName);
		}

		private static void SendEvent(string eventName, EventParameters parameters)
		{
			// Each name is sent at most once; it is added to SentEvents before logging, so it is
			// recorded even if logging throws.
			if (SentEvents.Contains(eventName))
				return;

			SentEvents.Add(eventName);
			AnalyticsManager.LogEvent(parameters ?? DefaultParameters(eventName));
		}

		public static void AppLaunch()
		{
			LoadSentEvents();
			SendEvent(AppLaunchedEvent, null);
			SaveSentEvents();
		}
	}
}
