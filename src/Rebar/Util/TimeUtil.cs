using UnityEngine;
using System;

namespace Rebar.Util
{
    /// <summary>
    /// Session bookkeeping uses monotonic readings from TimeManager.GetElapsedRealtime. Boot time,
    /// last uptime and total session time persist in PlayerPrefs as strings.
    /// </summary>
    public static class TimeUtil
    {
        public const string ServerTimeReceivedNotification = "CSServerTimeReceivedNotification";

        static long launchLocalTime;
        static long lastDeviceBootTime;
        static long sessionStartTime;
        static long sessionEndTime;
        static long totalPastSessionTime;
        static bool fetchingAccurateTime;

        static Action bgm;

        static TimeUtil()
        {
            launchLocalTime = TimeManager.GetElapsedRealtime();
            // A missing or unparsable value leaves lastDeviceBootTime at 0.
            long.TryParse(PlayerPrefs.GetString("bootTime"), out lastDeviceBootTime);

            long lastUptimeTimestamp;
            long.TryParse(PlayerPrefs.GetString("lastUptime"), out lastUptimeTimestamp);

            // A stored uptime above the current monotonic reading means the clock restarted, so
            // the device rebooted. The new boot time is estimated as the wall time of the last
            // pause. Example: boot 1,000,000 plus uptime 50,000, with the clock now at 2,000,
            // gives 1,050,000.
            if (lastUptimeTimestamp > launchLocalTime)
            {
                SetBootTime(lastDeviceBootTime + lastUptimeTimestamp);
            }

            if (!long.TryParse(PlayerPrefs.GetString("totalPastSessionTime"), out totalPastSessionTime))
            {
                totalPastSessionTime = 0;
            }

            Aragog.Instance.OnPause += HandleOnPause;
            // Shutdown runs the pause handler too, so totals are saved on exit.
            Aragog.Instance.OnShutdown += HandleOnPause;
            Aragog.Instance.OnResume += HandleOnResume;
            // Starts the first session at launch.
            HandleOnResume();
        }

        static void HandleOnPause()
        {
            PlayerPrefs.SetString("lastUptime", TimeManager.GetElapsedRealtime().ToString());

            // The end time is set before the total is saved, so the saved value counts the session
            // as ended at this reading.
            sessionEndTime = TimeManager.GetElapsedRealtime();
            PlayerPrefs.SetString("totalPastSessionTime", AppTotalSessionTime.ToString());
        }

        static void HandleOnResume()
        {
            // Adds the previous session only when a pause ended it after it began. At first launch
            // both are 0, so nothing is added.
            if (sessionEndTime > sessionStartTime)
            {
                totalPastSessionTime += sessionEndTime - sessionStartTime;
            }

            sessionStartTime = TimeManager.GetElapsedRealtime();
        }

        /// <summary>
        /// This method should be called when a service is launching that requires the
        /// latest timestamp-synced monotonic time possible.  This usually takes some
        /// time and network connections, so at the earliest possible moment that you
        /// know the server time is needed, call this function which will start the
        /// NTP updates if no server time has yet been received.  Once the server time
        /// is received, the updates are stopped again.
        /// </summary>
        public static void NeedAccurateTime()
        {
            // Returns early when a fetch is already running or server time is known, so observers
            // and NTP starts are not duplicated.
            if (fetchingAccurateTime || HasServerTime){ return; }
            
            fetchingAccurateTime = true;
            NotificationCenter.DefaultCenter.AddObserver(GotServerTime, TimeManager.TimestampChangedNotification);
            TimeManager.Instance.StartNTPTimeUpdates();
            
            if (!fetchingAccurateTime)
            {
                TimeManager.Instance.StopNTPTimeUpdates();
            }
        }

        static void GotServerTime(Notification note)
        {
            // The notification also fires for non-server sources, so this checks for server time
            // before stopping.
            if (HasServerTime)
            {
                fetchingAccurateTime = false;
                NotificationCenter.DefaultCenter.RemoveObserver(typeof(TimeUtil), TimeManager.TimestampChangedNotification);
                TimeManager.Instance.StopNTPTimeUpdates();
                NotificationCenter.DefaultCenter.PostNotification(TimeUtil.ServerTimeReceivedNotification);
                // Example: server time 5,000,000 with monotonic reading 20,000 gives boot time
                // 4,980,000.
                SetBootTime(CurrentTime - TimeManager.GetElapsedRealtime());
            }
        }

        /// <summary>
        /// Gets the current time in milliseconds since 1970, in UTC.
        /// </summary>
        /// <value>
        /// Time since 1970 in milliseconds
        /// </value>
        public static long CurrentTime
        {
            get
            {
                // With no server source the lookup yields null, which ConvertElapsedRealtime maps
                // to the wall-clock reference. TimeOffset is not applied here.
                return TimeManager.Instance.CurrentTimeMillis(TimeManager.Instance.AnySourceForTimestampType(Timestamp.TimestampType.ServerTime));
            }
        }

        public static DateTime CurrentDate
        {
            get
            {
                return TimeUtil.ConvertMillisecondsSince1970ToDateTime(CurrentTime);
            }
        }

        public static bool HasServerTime
        {
            get
            {
                return TimeManager.Instance.HasServerTime();
            }
        }

        /// <summary>
        /// Gets the app elapsed time since launch.
        /// </summary>
        /// <value>
        /// The app elapsed time since launch.
        /// </value>
        public static long AppRunningTime
        {
            get
            {
                return TimeManager.GetElapsedRealtime() - launchLocalTime;
            }
        }

        /// <summary>
        /// Gets the elapsed time of the app in the current session, since
        /// the last resume. Session begins on app launch and on resume.
        /// </summary>
        public static long AppCurrentSessionTime
        {
            get
            {
                // While paused, this returns the frozen length of the ended session; while
                // running, it is live.
                if (sessionEndTime > sessionStartTime)
                {
                    return sessionEndTime - sessionStartTime;
                }
                else
                {
                    return TimeManager.GetElapsedRealtime() - sessionStartTime;
                }
            }
        }

        /// <summary>
        /// The summation of all app sessions for the app's recorded history
        /// </summary>
        public static long AppTotalSessionTime
        {
            get {
                return totalPastSessionTime + AppCurrentSessionTime;
            }
        }

        /// <summary>
        /// Converts from the number of seconds since 1970 to a UTC DateTime with
        /// that time.
        /// </summary>
        /// <param name='secondsSince1970'>
        /// Seconds since January 1st 1970 00:00:00 GMT.
        /// </param>
        public static DateTime ConvertSecondsSince1970ToDateTime(double secondsSince1970)
        {
            DateTime epoch1970 = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            return epoch1970.AddSeconds(secondsSince1970);
        }

        public static DateTime ConvertMillisecondsSince1970ToDateTime(long millisecondsSince1970)
        {
            long ticks;
            DateTime epoch1970 = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            ticks = epoch1970.Ticks;
            // There are 10,000 ticks per millisecond, so 1,500 ms adds 15,000,000 ticks. Negative
            // values give dates before 1970.
            ticks += millisecondsSince1970 * TimeSpan.TicksPerMillisecond;
            return new DateTime(ticks, System.DateTimeKind.Utc);
        }
        
        /// <summary>
        /// Convert the current DateTime to counting numeral seconds since 1970, presuming the
        /// DateTime is in UTC
        /// </summary>
        /// <returns>
        /// Seconds since 1970
        /// </returns>
        /// <param name='date'>
        /// Date.
        /// </param>
        public static double ToSecondsSince1970(this DateTime date)
        {
            DateTime epoch1970 = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            // ToUniversalTime leaves Utc values unchanged but treats Local and Unspecified values
            // as local time.
            return (date.ToUniversalTime() - epoch1970).TotalSeconds;
        }

        /// <summary>
        /// This property takes the best known timestamp we can get right now by consulting
        /// to all known timestamp sources.  If no timestamp is available by any source,
        /// it simply defaults to what's known at boot time
        /// </summary>
        /// <value>
        /// The best know DateTime, or the system default otherwise.
        /// </value>
        public static DateTime BestGuessCurrentDateTime
        {
            get 
            {
                string source = TimeManager.Instance.AnySourceForTimestampType(Timestamp.TimestampType.ServerTime);
                if (source != null)
                {
                    return TimeUtil.ConvertMillisecondsSince1970ToDateTime(TimeManager.Instance.CurrentTimeMillis(source)) + TimeOffset;
                }
                else
                {
                    // Without server time this is the stored boot time plus uptime. While the boot
                    // time is still 0, the result is just uptime counted from 1970.
                    return TimeUtil.ConvertMillisecondsSince1970ToDateTime(lastDeviceBootTime + TimeManager.GetElapsedRealtime()) + TimeOffset;
                }
            }
        }
        
        public static TimeSpan TimeOffset { get; set; }
        
        static void SetBootTime (long bootTime)
        {
            lastDeviceBootTime = bootTime;
            
            // PlayerPrefs must be written on Unity's main thread. The uptime is saved alongside,
            // so the next launch's reboot check compares against the reading taken with this boot
            // time.
            ThreadingUtil.Instance.RunOnUnityMainThread(delegate {
                PlayerPrefs.SetString("lastUptime", TimeManager.GetElapsedRealtime().ToString());
                PlayerPrefs.SetString("bootTime", lastDeviceBootTime.ToString());
            }, 0f);
        }
        
        public static long BootTime { get {return lastDeviceBootTime;} }
        
        public static DateTime GetNextDateOnDayOfWeek(DateTime referenceDate,DayOfWeek day) {
            System.Globalization.Calendar cal = System.Globalization.CultureInfo.InvariantCulture.Calendar;
            System.DayOfWeek curDay = cal.GetDayOfWeek(referenceDate);
            int dayDiff = day - curDay;
            // Never returns the reference day itself: a matching weekday moves a full week ahead.
            // Example: Friday to Monday gives 1 - 5 = -4, so +3 days.
            if(dayDiff <= 0)
                dayDiff += 7;
            return referenceDate.AddDays(dayDiff);
        }

        public static DateTime GetLastDateOnDayOfWeek (DateTime referenceDate, DayOfWeek day)
        {
            System.Globalization.Calendar cal = System.Globalization.CultureInfo.InvariantCulture.Calendar;
            System.DayOfWeek curDay = cal.GetDayOfWeek(referenceDate);
            int dayDiff = curDay - day;
            // Unlike the next-date variant, a matching weekday returns referenceDate itself.
            // Example: Monday back to Friday gives 1 - 5 = -4, so 3 days back.
            if (dayDiff < 0)
                dayDiff += 7;
            return referenceDate.AddDays(-dayDiff);
        }
    }
}
