using System.Collections.Generic;

namespace Rebar.Util
{
	/// <summary>
	/// Bit sets kept in a ulong, or in a list/array of ulongs where bit i is bit (i % 64) of
	/// element i / 64. The list forms grow the list; the array forms change the array in place.
	/// </summary>
	public static class BitSetUtil
	{
		public static bool IsBitSet( this ulong bits, int index )
		{
			return ( bits & ( 1UL << index ) ) != 0;
		}

		public static ulong SetBit( this ulong bits, int index, bool set = true )
		{
			return set ? bits | ( 1UL << index ) : bits & ~( 1UL << index );
		}

		public static int NumberOfBitsSet( this ulong bits )
		{
			int count = 0;
			for ( ; bits != 0; bits &= bits - 1 )
			{
				count++;
			}
			return count;
		}

		public static bool IsBitSet( this IList<ulong> bits, int index )
		{
			int element = index / 64;
			return bits != null && element < bits.Count && bits[element].IsBitSet( index % 64 );
		}

		public static void SetBit( this List<ulong> bits, int index, bool set = true )
		{
			int element = index / 64;
			while ( bits.Count <= element )
			{
				bits.Add( 0 );
			}
			bits[element] = bits[element].SetBit( index % 64, set );
		}

		public static void SetBit( this ulong[] bits, int index, bool set = true )
		{
			bits[index / 64] = bits[index / 64].SetBit( index % 64, set );
		}

		public static int NumberOfBitsSet( this IEnumerable<ulong> bits )
		{
			int count = 0;
			if ( bits != null )
			{
				foreach ( ulong element in bits )
				{
					count += element.NumberOfBitsSet();
				}
			}
			return count;
		}
	}
}
