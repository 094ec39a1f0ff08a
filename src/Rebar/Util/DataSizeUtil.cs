using System;
using System.Globalization;

namespace Rebar.Util
{
	public static class DataSizeUtil
	{
		private static readonly string[] Units = { "B", "KB", "MB", "GB" };

		/// <summary>
		/// Formats a byte count in the largest unit (1024 steps) that keeps it at 1 or more.
		/// {0} is the number and {1} the unit; whole bytes use wholeFormat, larger units
		/// fractionFormat (e.g. "{0:N1} {1}" gives "1.5 MB").
		/// </summary>
		public static string FormatDataSize( long bytes, string fractionFormat, string wholeFormat )
		{
			double size = bytes;
			int unit = 0;
			while ( Math.Abs( size ) >= 1024 && unit < Units.Length - 1 )
			{
				size /= 1024;
				unit++;
			}
			return string.Format( CultureInfo.InvariantCulture, unit == 0 ? wholeFormat : fractionFormat, size, Units[unit] );
		}
	}
}
