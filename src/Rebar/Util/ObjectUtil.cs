/*
 * Null-tolerant equality through the default comparer, and UTF-8 conversion between strings and
 * their bytes.
 */
using System.Collections.Generic;
using System.Text;

namespace Rebar.Util
{
	public static class ObjectUtil
	{
		/// <summary>
		/// Equality that allows nulls on either side.
		/// </summary>
		public static bool IsEqual<T>( T a, T b )
		{
			// Two nulls are equal; otherwise IEquatable<T> is used when T implements it.
			return EqualityComparer<T>.Default.Equals( a, b );
		}

		public static byte[] GetBytes( string text )
		{
			return Encoding.UTF8.GetBytes( text );
		}

		public static string GetString( byte[] data )
		{
			return Encoding.UTF8.GetString( data );
		}
	}
}
