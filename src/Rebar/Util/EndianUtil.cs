using System;

namespace Rebar.Util
{
	public static class EndianUtil
	{
		/// <summary>
		/// Reverses the byte order of data in place and returns it, turning big-endian bytes into
		/// the little-endian order BitConverter reads.
		/// </summary>
		public static byte[] Reverse( byte[] data )
		{
			Array.Reverse( data );
			return data;
		}
	}
}
