using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using DaveyM69.Components;

namespace Rebar.Util
{
	/// <summary>
	/// Keeps one reference pair per source name: an actual time plus the monotonic reading taken at
	/// that moment. Later monotonic readings are mapped through that pair to the source's time.
	/// managerlockObject guards the NTP polling state, and referencesLockObject guards the
	/// reference dictionary.
	/// </summary>
	public class TimeManager
	{
		public static TimeManager Instance {get;private set;}
		private object managerlockObject = new object();
		private object referencesLockObject = new object();
		public const string TimestampChangedNotification = "CSTimeManagerTimestampChanged";
		public const string TimestampSourceKey = "source";
		
		public const string SourceNTP = "ntp";
		public const string SourceWallClock = " wallClock";
		
		/// <summary>
		/// Wait times before the next NTP update, indexed by how good the last
		/// response was plus the number of failures so far.
		/// </summary>
        static readonly float[] NtpUpdateIntervals = new float[] {
                                        60,
                                        60*2,
                                        60*3,
                                        60*6,
                                        60*12,
                                        60*24,
                                        60*48,
                                        };
		
		private System.Collections.Generic.Dictionary<string,ReferenceTimestamp> references;
		private DaveyM69.Components.SNTPClient ntpClock;
		private bool ntpClockRunning;
		private bool stopNTPClock;
		
		/// <summary>
		/// Ring of the last four NTP clock offsets, in seconds. A response counts as good only when
		/// all four agree closely.
		/// </summary>
		private double[] recentNtpOffsets = new double[4];
		private int ntpOffsetIndex;
		/// <summary>
		/// Counts successful responses up to the ring length, so the spread check only runs once
		/// the ring holds four real offsets.
		/// </summary>
		private int goodNtpUpdateCount;
		
		[DllImport("Rebar", EntryPoint="CSGetMonotonicTime")]
		private static extern long CSGetMonotonicTime();
		
		private class ReferenceTimestamp
		{
			public Timestamp actualTimestamp;
			public long referenceTimestamp;
			
			public ReferenceTimestamp(Timestamp actualTimestamp, long referenceTimestamp)
			{
				this.actualTimestamp = actualTimestamp;
				this.referenceTimestamp = referenceTimestamp;
			}
		}
		
		static TimeManager()
		{
			// The static constructor builds the first instance, so Instance is set before any
			// member is used.
			Instance = new TimeManager();
		}
		
		//Initialize with a wallclock timestamp.
		private TimeManager()
		{
			Instance = this;
			references = new System.Collections.Generic.Dictionary<string, ReferenceTimestamp>();
			// Seeds the wall-clock source so that ConvertElapsedRealtime has a fallback reference,
			// unless RemoveTimestamp later removes it.
			SetActualTimestamp(Timestamp.NewCurrentWallClockTimestamp(), GetElapsedRealtime(), SourceWallClock);
		}
		
		public void StartNTPTimeUpdates() 
		{
			lock(managerlockObject)
			{
				// A start cancels an earlier stop request.
				stopNTPClock = false;
				// The running flag keeps repeated calls from starting a second query chain. The
				// client and its handler are created only once, so a restart never adds a second
				// subscription.
				if( !ntpClockRunning )
				{
					ntpClockRunning = true;
					if (ntpClock == null)
					{
	                    ntpClock = new SNTPClient(new [] {"ntp1.time-sync.example", "ntp2.time-sync.example", "ntp3.time-sync.example", "ntp4.time-sync.example"});
	                    ntpClock.QueryServerCompleted += NtpTimeUpdated;
					}
                    ntpClock.QueryServerAsync();
				}
			}
		}
		
		public void StopNTPTimeUpdates() 
		{
			lock(managerlockObject)
			{
				stopNTPClock = true;
			}
		}
		
		void NtpTimeUpdated(System.Object sender, DaveyM69.Components.SNTP.QueryServerCompletedEventArgs e) 
		{
			lock(managerlockObject)
			{
				// After a stop request the chain ends here: the running flag is cleared and no
				// further query is scheduled.
				if (stopNTPClock)
				{
					ntpClockRunning = false;
					return;
				}
				
				bool ntpUpdateWasGood = false;
				
                 if (e.Succeeded) 
				 {
                     // LocalClockOffset is in seconds, so an offset of 0.35 shifts the device time
                     // by +350 ms. The result is paired with the monotonic reading taken now.
                     Timestamp time = new Timestamp(CurrentTimeMillis() + (long) (e.Data.LocalClockOffset * 1000), Timestamp.TimestampType.ServerTime);
                     SetActualTimestamp(time, GetElapsedRealtime(), SourceNTP);
                    
                    recentNtpOffsets[ntpOffsetIndex] = e.Data.LocalClockOffset;
                    ntpOffsetIndex = (ntpOffsetIndex + 1) % recentNtpOffsets.Length;
                    
                    // Example: offsets 0.10, 0.25, 0.18 and 0.12 spread by 0.15 s, which is within
                    // 0.2, so the update is good.
                    if (goodNtpUpdateCount >= recentNtpOffsets.Length)
                    {
                        float min = Single.MaxValue, max = Single.MinValue;
                        foreach(float f in recentNtpOffsets)
                        {
                            min = Math.Min(min, f);
                            max = Math.Max(max, f);
                        }
                        ntpUpdateWasGood = (max - min) <= 0.2f;
                    }
                    else
                    {
                        goodNtpUpdateCount++;
                    }
                 } 
                 else 
				 {
                    // A failure restarts the four-sample window, so after one failed response four
                    // new successes are needed before an update counts as good again.
                    ntpOffsetIndex = 0;
                    goodNtpUpdateCount = 0;
                 }
                 
                {
                     // A better stratum and a stable offset earn a longer wait. Example:
                     // Secondary, not good, FailureCount 2 gives index 4, which is 60*12.
                     Int32 schedulingIndex = 0;
                    if (e.Data != null) 
                    {
                        
                        if (e.Data.Stratum == DaveyM69.Components.SNTP.Stratum.Primary) 
                        {
                            schedulingIndex = ntpUpdateWasGood ? 4 : 3;
                        } 
                        else if (e.Data.Stratum == DaveyM69.Components.SNTP.Stratum.Secondary) 
                        {
                            schedulingIndex = ntpUpdateWasGood ? 3 : 2;
                        }
                        else
                        {
                            schedulingIndex = ntpUpdateWasGood ? 2 : 0;
                        }
                    }
                     //Everytime a retry is needed, use a later time.  This should
                     //aid with backing off the NTP servers when there's no internet connection or
                     //the servers are down
                     schedulingIndex += e.FailureCount;
                     // Past the last interval the client moves to another server and polling
                     // restarts at the shortest wait. For example, Primary and good (4) plus 3
                     // failures gives 7.
                     if (schedulingIndex >= NtpUpdateIntervals.Length) 
                    {
                        e.SkipServer = true;
                        schedulingIndex = 0;
                    }
                     ThreadingUtil.Instance.RunOnBackgroundThread(ScheduleLater, NtpUpdateIntervals[schedulingIndex]);
                    
                }
			}
		}
		
		private void ScheduleLater()
		{
			lock(managerlockObject)
			{
				if(stopNTPClock)
				{
					ntpClockRunning = false;
					return;
				}
				ntpClock.QueryServerAsync();
			}
		}
		
		public bool HasServerTime() 
		{
			lock(referencesLockObject)
			{
				foreach (ReferenceTimestamp reference in references.Values) {
	                if (reference.actualTimestamp.TimeType == Timestamp.TimestampType.ServerTime) {
	                    return true;
	                }
	            }
			}
            return false;
        }

        /// <summary>
        /// Only ElapsedRealtime timestamps are converted; any other type is returned unchanged.
        /// </summary>
        public Timestamp ConvertAnyTimestamp(Timestamp timestamp, long currentTimestamp, String source) {
            if (timestamp == null) {
                return null;
            }
            if (timestamp.TimeType == Timestamp.TimestampType.ElapsedRealtime) {
				// A currentTimestamp of 0 forces conversion through a stored reference even when
				// there is no server time.
				if (HasServerTime() || currentTimestamp == 0) {
                    return ConvertElapsedRealtime(timestamp, source);
                } else {
                    // There is no way to represent the amount of time since now
                    // as a Timestamp but getMonotonicTime() is used a reference
                    // too and so it will always have the same relationship
                    // to itself.
                    return timestamp.Convert(currentTimestamp, 0, Timestamp.TimestampType.TimeSinceNow);
                }
            } else {
                return timestamp;
            }
        }

        public Timestamp ConvertElapsedRealtime(Timestamp timestamp, String source) {
            if (timestamp == null) {
                return null;
            }
            ReferenceTimestamp reference;
			
			lock(referencesLockObject)
			{
				// A null or unknown source falls back to the wall-clock reference.
				if ((source == null) || (!references.ContainsKey(source))) {
	                source = SourceWallClock;
	            }
				reference = references.Get(source);
			}
            return timestamp.Convert(reference.referenceTimestamp, reference.actualTimestamp.TimestampMillis, reference.actualTimestamp.TimeType);
        }
		
		/// <summary>
		/// Gets the time in milliseconds since 1970, synchronously.
		/// This time may not be server-synchronized or it may not
		/// be based on a monotonic clock, so this should not be
		/// used to reference durations except in order to sync a
		/// legacy system that reports milliseconds since 1970.
		/// </summary>
		/// <returns>
		/// The current time millis in UTC
		/// </returns>
        public static long CurrentTimeMillis() {
            DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            TimeSpan span = DateTime.UtcNow - unixEpoch;
            // The cast truncates fractional milliseconds toward zero.
            return (long) span.TotalMilliseconds;
        }
		
        public long CurrentTimeMillis(String source) {
            // Reads the monotonic clock now and maps it through the chosen source's reference.
            return ConvertElapsedRealtime(Timestamp.NewElapsedRealtimeTimestamp(), source).TimestampMillis;
        }
		
        public void SetActualTimestamp(Timestamp actualTimestamp, long referenceTimestamp, String source) {
			ReferenceTimestamp reference = new ReferenceTimestamp(actualTimestamp, referenceTimestamp);
			
			lock(referencesLockObject)
			{
               references.Put(source, reference);
			}
			
			// Every source change posts this, including the wall-clock seed in the constructor.
			// TimeUtil listens for it to detect server time.
			NotificationCenter.DefaultCenter.PostNotificationOnMainThread(TimeManager.TimestampChangedNotification, this, 
				new Dictionary<string, object>() {
                        { TimeManager.TimestampSourceKey, source }
			});
        }

        public void RemoveTimestamp(String source) {
			lock(referencesLockObject)
			{
                references.Remove(source);
			}
        }

		public List<String> GetAllTimeSources() 
		{	
			List<string> sources;
			lock(referencesLockObject)
			{
				sources = new List<string>(references.Keys);
			}
			return sources;
        }

        public string AnySourceForTimestampType(Timestamp.TimestampType type) {
            string bestSource = null;
			lock(referencesLockObject)
			{
                // Returns the last matching source that the dictionary enumerates, except that a
                // match named "analytics" is taken at once.
                foreach (string source in references.Keys) {
                    ReferenceTimestamp reference = references[source];
                    if (reference.actualTimestamp.TimeType == type) {
                        bestSource = source;
                        if (bestSource.Equals("analytics")) {
                            break;
                        }
                    }
                }
			}
            return bestSource;
        }
		
		
		/// Before an action is sent to the server, it should be timestamped locally with
		/// a version of the timestamp that has been passed to setActualTimestamp, and a
		/// corresponding version of GetElapsedRealtime() which is an RTC_WAKEUP time makes
		/// that easier. Then when the response is received from the server, a timestamp
		/// connected to our merged timestamp->monotonic timestamps can be set, using the
		/// timestamp in the response along with the monotonic timestamp.
        public void SetReceivedTimestampFromServer(long timeFromServer, long responseTimeFromClient, String source) {
            // responseTimeFromClient must be a GetElapsedRealtime reading, since it becomes the
            // monotonic half of the reference pair.
            SetActualTimestamp(new Timestamp(timeFromServer, Timestamp.TimestampType.ServerTime), responseTimeFromClient, source);
        }
		
        public static long GetElapsedRealtime() {
            return CSGetMonotonicTime();
        }

        public static void UnitTestResetInstance() {
            Instance = new TimeManager();
        }
	}
}
