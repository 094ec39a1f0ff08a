using System.Collections.Generic;

namespace Rebar.Util
{
	public static class CollectionUtil
	{
		/// <summary>
		/// An element picked with UnityEngine.Random; the default value for an empty collection.
		/// </summary>
		public static T RandomElement<T>( this IList<T> list )
		{
			if ( list == null || list.Count == 0 )
			{
				return default( T );
			}
			return list[UnityEngine.Random.Range( 0, list.Count )];
		}
	}
}
