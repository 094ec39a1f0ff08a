using System;
using System.Collections.Generic;
using System.Linq;

namespace Rebar.Util
{
	public static class EnumUtil
	{
		/// <summary>
		/// The members of enum T in value order; with distinct, members sharing a value once.
		/// </summary>
		public static IEnumerable<T> GetValues<T>( bool distinct = false )
		{
			IEnumerable<T> values = Enum.GetValues( typeof( T ) ).Cast<T>();
			return distinct ? values.Distinct() : values;
		}
	}
}
