using System;

namespace Rebar.Util
{
	public static class StringFormatting
	{
		/// <summary>
		/// The time left until targetSecondsSince1970, measured from GameTime.Now: "h:mm:ss", or
		/// "m:ss" under an hour; with showDays, whole days are given first ("2d 3:04:05").
		/// noTimeResult once the target has been reached.
		/// </summary>
		public static string FormatCountdown( long targetSecondsSince1970, bool showDays, string noTimeResult )
		{
			long remaining = targetSecondsSince1970 - (long)Math.Ceiling( GameTime.Now.ToSecondsSince1970() );
			if ( remaining <= 0 )
			{
				return noTimeResult;
			}

			TimeSpan span = TimeSpan.FromSeconds( remaining );
			long hours = (long)span.TotalHours;
			string days = string.Empty;
			if ( showDays && span.Days > 0 )
			{
				days = span.Days + "d ";
				hours = span.Hours;
			}
			if ( hours > 0 || days.Length > 0 )
			{
				return string.Format( "{0}{1}:{2:00}:{3:00}", days, hours, span.Minutes, span.Seconds );
			}
			return string.Format( "{0}:{1:00}", span.Minutes, span.Seconds );
		}
	}
}
