/*
 * Decodes DER/BER-encoded ASN.1 bytes into nested .NET values. ReadFully starts a reader at offset
 * 0, and ReadElement recurses through the data. It returns object[] for SEQUENCE and SET, int or
 * byte[] for INTEGER, byte[] for BIT STRING and OBJECT IDENTIFIER content, strings for UTF8String
 * and IA5String, and null for NULL or any other tag, whose content it skips. Every read goes
 * through ReadTag, which parses one header with ASN1_get_object and asn1_get_length, moves pos
 * past it and leaves the content size in length. StartSequence and FinishSequence must be called
 * in pairs, because they push and pop the end bound that Remaining measures against.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace Rebar.Util
{
	/// <summary>
	/// Used to parse ASN.1 files. A limited library, which really only handles what we need to use it for--parsing
	/// the certificate in AndroidReceiptValidator (Reference: http://www.itu.int/ITU-T/studygroups/com17/languages/X.690-0207.pdf).
	/// </summary>
	public class ASN1Reader
	{
		/// <summary>
		/// These are tag numbers as ReadTag returns them, with the class and constructed bits
		/// stripped, so a SEQUENCE header byte 0x30 yields 16.
		/// </summary>
		public const int V_ASN1_INTEGER = 2;
		public const int V_ASN1_BIT_STRING = 3;
		public const int V_ASN1_OCTET_STRING = 4;
		public const int V_ASN1_NULL = 5;
		public const int V_ASN1_OBJECT_IDENTIFIER = 6;
		public const int V_ASN1_UTF8STRING = 12;
		public const int V_ASN1_SEQUENCE = 16;
		public const int V_ASN1_SET = 17;
		public const int V_ASN1_IA5STRING = 22;

		/// <summary>
		/// These are masks over the first header byte: 0x20 marks a constructed encoding, the top
		/// two bits hold the class, and all five low bits set (0x1F) mean the tag number continues
		/// in the following bytes.
		/// </summary>
		private const int V_ASN1_CONSTRUCTED = 0x20;
		private const int V_ASN1_PRIVATE = 0xc0;
		private const int V_ASN1_PRIMITIVE_TAG = 0x1f;

		private byte[] myData;
		/// <summary>
		/// pos is the read offset into myData; end is the exclusive bound of the current sequence,
		/// and the two lists stack the bounds of the enclosing sequences.
		/// </summary>
		private int pos;
		private int maxLength;
		private int end;
		private List<int> prevLengths;
		private List<int> prevEnds;
		/// <summary>
		/// This is the content size from the header that ReadTag parsed last; the readers use it to
		/// know how many bytes follow.
		/// </summary>
		private int length;

		/// <summary>
		/// Constructs a reader that can parse the given encoded data.
		/// </summary>
		public ASN1Reader( byte[] data )
		{
			myData = data;
			maxLength = myData.Length;
			end = maxLength;
			prevLengths = new List<int>();
			prevEnds = new List<int>();
		}

		public static object ReadFully( byte[] data )
		{
			ASN1Reader reader = new ASN1Reader( data );
			int tag;
			return reader.ReadElement( out tag );
		}

		private object ReadElement( out int tag )
		{
			// Peeks at the header to choose a reader, then rewinds so that reader parses the
			// header itself; the length from the peek still decides the path, so a 5-byte INTEGER
			// goes to ReadIntegerBytes.
			int before = pos;
			tag = ReadTag();
			pos = before;

			switch ( tag )
			{
				case V_ASN1_INTEGER:
					if ( length <= 4 )
					{
						return ReadInteger();
					}
					else
					{
						return ReadIntegerBytes();
					}
				case V_ASN1_BIT_STRING:
					return ReadBitString();
				case V_ASN1_SEQUENCE:
				case V_ASN1_SET:
				{
					StartSequence();
					List<object> objects = new List<object>();
					// Remaining is bounded by the sequence end set in StartSequence, so this loop
					// reads only this element's children.
					while ( Remaining > 0 )
					{
						int tmpTag;
						object obj = ReadElement( out tmpTag );
						objects.Add( obj );
					}
					FinishSequence();
					return objects.ToArray();
				}
				case V_ASN1_UTF8STRING:
					return ReadUTF8String();
				case V_ASN1_IA5STRING:
					return ReadIA5String();
				case V_ASN1_OBJECT_IDENTIFIER:
					StartSequence();
					byte[] data = GetSequenceData();
					FinishSequence();
					return data;
				case V_ASN1_NULL:
					// NULL has no content, so consuming the header is enough.
					ReadTag();
					return null;
				// Tags of other classes come back with only their number, so a context-specific
				// [0] (byte 0xA0) arrives as tag 0 and lands here, skipped as a whole.
				default:
					ReadTag();
					pos += length;
					return null;
			}
		}

		public int ReadTag()
		{
			int ret = ASN1_get_object( myData, ref pos, out length, out int tag, out int clazz, Remaining );
			// The length is compared after pos has moved past the header, so the content must fit
			// within the current sequence; a 0x80 bit in ret flags a truncated or malformed
			// header.
			if ( ( ret & 0x80 ) != 0 || length < 0 || length > Remaining )
			{
				throw new FormatException( "Invalid ASN.1 element header or length." );
			}
			return tag;
		}

		public int ReadInteger()
		{
			int result = 0;

			if ( ReadTag() == V_ASN1_INTEGER )
			{
				for ( int i = 0; i < length; i++ )
				{
					// This is big-endian unsigned accumulation: content bytes 01 00 give 256.
					result = ( result << 8 ) + myData[ pos++ ];
				}
			}
			return result;
		}

		public byte[] ReadBitString()
		{
			byte[] result = null;

			if ( ReadTag() == V_ASN1_BIT_STRING )
			{
				if ( length < 1 )
				{
					throw new FormatException( "Invalid ASN.1 bit string length." );
				}
				// The first content byte counts the unused trailing bits and is dropped, so a bit
				// string of length 1 yields an empty array.
				result = new byte[ length - 1 ];
				Array.Copy( myData, pos + 1, result, 0, length - 1 );
			}

			// The content is skipped even when the tag did not match, so pos stays aligned with
			// the next element; ReadIntegerBytes and ReadString do the same.
			pos += length;

			return result;
		}

		public byte[] ReadIntegerBytes()
		{
			byte[] result = null;

			if ( ReadTag() == V_ASN1_INTEGER )
			{
				result = new byte[ length ];
				Array.Copy( myData, pos, result, 0, length );
			}
			pos += length;

			return result;
		}

		public int StartSequence()
		{
			int tag = ReadTag();

			// Saves the outer bounds before narrowing end to this element's content.
			prevLengths.Add( maxLength );
			prevEnds.Add( end );
			maxLength = length;
			end = pos + length;

			return tag;
		}

		public void FinishSequence()
		{
			pos = end;
			maxLength = prevLengths.Pop();
			end = prevEnds.Pop();
		}

		public byte[] GetSequenceData()
		{
			// Copies from pos to the current end without moving pos; FinishSequence then steps
			// past the data.
			byte[] seq = new byte[ Remaining ];
			Array.Copy( myData, pos, seq, 0, seq.Length );
			return seq;
		}

		public string ReadString( int expectedTag, System.Text.Encoding encoding )
		{
			string result = null;

			if ( ReadTag() == expectedTag )
			{
				result = encoding.GetString( myData, pos, length );
			}
			pos += length;

			return result;
		}

		public string ReadUTF8String()
		{
			return ReadString( V_ASN1_UTF8STRING, Encoding.UTF8 );
		}

		public string ReadIA5String()
		{
			return ReadString( V_ASN1_IA5STRING, Encoding.ASCII );
		}

		public long Remaining
		{
			get
			{
				return ( end - pos );
			}
		}

		// Based on asn1_get_object() in OpenSSL
		private static int ASN1_get_object( byte[] pp, ref int ppos, out int length, out int tag, out int clazz, long max )
		{
			// Parses from a copy of the offset and writes ppos back only on success. It returns
			// 0x80 on failure; otherwise it returns the constructed bit (0x20) combined with 1 for
			// indefinite length.
			int tmp = ppos;
			length = 0;
			tag = 0;
			clazz = 0;
			if ( max == 0 )
			{
				return 0x80;
			}

			int ret = pp[ tmp ] & V_ASN1_CONSTRUCTED;
			clazz = pp[ tmp ] & V_ASN1_PRIVATE;

			int p_tmp = pp[ tmp ] & V_ASN1_PRIMITIVE_TAG;
			if ( p_tmp == V_ASN1_PRIMITIVE_TAG )
			{
				tmp++;
				if ( ( max -= 1 ) == 0 )
				{
					return 0x80;
				}

				long pc = 0;
				// Each byte with its high bit set carries 7 more tag bits, so 1F 81 01 builds tag
				// (1 << 7) | 1 = 129.
				while ( ( pp[ tmp ] & 0x80 ) != 0 )
				{
					pc <<= 7;
					pc |= ( byte )( pp[ tmp++ ] & 0x7f );
					if ( ( max -= 1 ) == 0 )
					{
						return 0x80;
					}
				}

				pc <<= 7;
  				pc |= ( byte )( pp[ tmp++ ] & 0x7f );
  				tag = ( int )pc;
			}
			else
			{
				tag = p_tmp;

				tmp++;
				if ( ( max -= 1 ) == 0 ) 
				{
					return 0x80;
				}
			}

			if ( !asn1_get_length( pp, ref tmp, out int inf, out length, ( int ) max ) )
			{
				return 0x80;
			}

			ppos = tmp;
			return ( ret | inf );
		}
 
		private static bool asn1_get_length( byte[] pp, ref int ppos, out int inf, out int rl, int max )
		{
			int tmp = ppos;
			int ret = 0;

			rl = 0;
			inf = 0;
			// max counts the bytes left, and at least one is needed for the first length byte.
			if ( max-- < 1 )
			{
				return false;
			}

			// A lone 0x80 means indefinite length, and rl stays 0.
			if ( pp[ tmp ] == 0x80 )
			{
				inf = 1;
				ret = 0;
				tmp++;
			}
			else
			{
				inf = 0;

				// The short form keeps the length in the low seven bits. The long form keeps there
				// the count of length bytes that follow, so 82 01 00 reads two bytes for 256.
				int i = pp[ tmp ] & 0x7f;
				if ( ( pp[ tmp++ ] & 0x80 ) != 0 )
				{
					if ( max < i )
					{
						return false;
					}
					// Leading zero bytes are skipped so that at most four significant bytes remain
					// to fill an int; a result with the sign bit set, as from 84 80 00 00 00, is
					// rejected below.
					while ( i > 0 && pp[ tmp ] == 0 )
					{
						tmp++;
						i--;
					}
					if ( i > sizeof( int ) )
					{
						return false;
					}
					while ( i-- > 0)
					{
						ret <<= 8;
						ret |= pp[ tmp++ ];
					}
					if ( ret < 0 )
					{
						return false;
					}
				}
				else
				{
					ret = i;
				}
			}

			ppos = tmp;
			rl = ret;
			return true;
		}
	}
}
