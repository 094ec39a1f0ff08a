/*
 * Inflates a whole gzip byte array in memory by copying a GZipStream into a MemoryStream and
 * returning its bytes.
 */
using System.IO;
using System.IO.Compression;

namespace Rebar.Util
{
	public static class GZipUtil
	{
		public static byte[] Decompress( byte[] data )
		{
			using ( GZipStream gzip = new GZipStream( new MemoryStream( data ), CompressionMode.Decompress ) )
			using ( MemoryStream output = new MemoryStream() )
			{
				gzip.CopyTo( output );
				return output.ToArray();
			}
		}
	}
}
