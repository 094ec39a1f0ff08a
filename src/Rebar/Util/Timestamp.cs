namespace Rebar.Util
{
	/// <summary>
	/// A time in milliseconds together with the clock it was read from.
	/// </summary>
	public class Timestamp
	{
		public enum TimestampType
		{
			/// <summary>Milliseconds since the device booted (TimeManager.GetElapsedRealtime).</summary>
			ElapsedRealtime,
			/// <summary>Milliseconds since 1970 from the device clock.</summary>
			WallClock,
			/// <summary>Milliseconds since 1970 from a server.</summary>
			ServerTime,
			/// <summary>Milliseconds relative to now.</summary>
			TimeSinceNow
		}

		public long TimestampMillis { get; private set; }
		public TimestampType TimeType { get; private set; }

		public Timestamp( long timestampMillis, TimestampType timeType )
		{
			TimestampMillis = timestampMillis;
			TimeType = timeType;
		}

		public static Timestamp NewCurrentWallClockTimestamp()
		{
			return new Timestamp( TimeManager.CurrentTimeMillis(), TimestampType.WallClock );
		}

		public static Timestamp NewElapsedRealtimeTimestamp()
		{
			return new Timestamp( TimeManager.GetElapsedRealtime(), TimestampType.ElapsedRealtime );
		}

		/// <summary>
		/// Maps this timestamp onto another clock through a reference pair: the time that clock
		/// read (referenceActualMillis) when this timestamp's clock read referenceMillis.
		/// </summary>
		public Timestamp Convert( long referenceMillis, long referenceActualMillis, TimestampType type )
		{
			return new Timestamp( referenceActualMillis + ( TimestampMillis - referenceMillis ), type );
		}
	}
}
