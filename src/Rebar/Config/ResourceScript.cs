/*
 * A serialized array of Unity objects is kept, which subclasses read and write by index through
 * typed helpers.
 */
using UnityEngine;
using System;

namespace Rebar.Config
{
	public class ResourceScript : MonoBehaviour
	{
		[ SerializeField ]
		UnityEngine.Object[] storage;

		protected T FetchItem<T>( int index ) where T : UnityEngine.Object
		{
			if( storage == null || index >= storage.Length )
				return null;

			return storage[ index ] as T;
		}

		protected void StoreItem( int index, UnityEngine.Object value )
		{
			if( storage == null )
				storage = new UnityEngine.Object[ index + 1 ];

			// The array grows to exactly index + 1, keeping existing entries; for example, index 3
			// on length 1 gives length 4.
			if( index >= storage.Length )
				Array.Resize( ref storage, index + 1 );
		
			storage[ index ] = value;
		}
	}
}
