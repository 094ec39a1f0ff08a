/*
 * Until Initialize runs, LogEvent and LogTransaction only append to two queues. Initialize then
 * creates the two adapters, changes the state, and replays both queues in arrival order, events
 * before transactions, before emptying them. After that, each call goes straight to every adapter
 * in the order they were added.
 */
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Analytics
{
    /// <summary>
    /// Sends every event and purchase to the registered analytics services (Unity Analytics and
    /// Facebook app events), each of which keeps only the events whose target names it. Events
    /// logged before Initialize are held and sent then. Initialize posts "AnalyticsInitialized".
    /// </summary>
    public static class AnalyticsManager
    {
        public const string AnalyticsInitializedNotification = "AnalyticsInitialized";

        private static AnalyticsState state = AnalyticsState.Uninitialized;
        private static readonly List<IAnalytics> services = new List<IAnalytics>();
        private static readonly List<EventParameters> pendingEvents = new List<EventParameters>();
        private static readonly List<KeyValuePair<IAPPurchase, IAPProduct>> pendingTransactions = new List<KeyValuePair<IAPPurchase, IAPProduct>>();

        public static void Initialize()
        {
            // Initialize runs its body at most once, so a second call cannot add the adapters
            // again and make every event be sent twice.
            if (state != AnalyticsState.Uninitialized)
            {
                return;
            }

            services.Add(new UnityAnalyticsAdapter());
            services.Add(new FacebookAnalyticsAdapter());
            // State must be Running before the replay. Otherwise LogEvent would add each buffered
            // event back to pendingEvents while that list is being enumerated, and the enumeration
            // would throw.
            state = AnalyticsState.Running;

            foreach (var parameters in pendingEvents)
            {
                LogEvent(parameters);
            }
            pendingEvents.Clear();
            foreach (var transaction in pendingTransactions)
            {
                LogTransaction(transaction.Key, transaction.Value);
            }
            pendingTransactions.Clear();

            NotificationCenter.DefaultCenter.PostNotification(AnalyticsInitializedNotification, null);
        }

        public static AnalyticsState GetState()
        {
            return state;
        }

        public static void LogEvent(EventParameters parameters)
        {
            // Running is the only other state, so any call made after Initialize is never queued.
            if (state == AnalyticsState.Uninitialized)
            {
                pendingEvents.Add(parameters);
                return;
            }
            foreach (var service in services)
            {
                service.LogEvent(parameters);
            }
        }

        public static void LogTransaction(IAPPurchase purchase, IAPProduct product)
        {
            if (state == AnalyticsState.Uninitialized)
            {
                pendingTransactions.Add(new KeyValuePair<IAPPurchase, IAPProduct>(purchase, product));
                return;
            }
            foreach (var service in services)
            {
                service.LogTransaction(purchase, product);
            }
        }
    }
}
