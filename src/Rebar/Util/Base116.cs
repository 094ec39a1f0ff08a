using System;

namespace Rebar.Util
{
    /// <summary>
    /// A base116 encoder/decoder.
    /// 
    /// Characters in the Base116 string are ranges from 11 to 126
    /// for maximal compactness.
    /// 
    /// Every 6 bytes of data become 7 characters. A trailing group of fewer than 6 bytes
    /// becomes one character more than the number of bytes in it.
    /// 
    /// The alogrithm is the same as Base64 with more bits per character.
    /// </summary>
    public static class Base116
    {
        /// <summary>
        /// Digit values 0 to 115 map to chars 11 to 126, giving 116 symbols; Decode rejects any
        /// character outside this range.
        /// </summary>
        private const char startChar = (char)11;                    // the first value we use
        private const char maxChar = '~';                           // the last value we use

        // Get the Base-116 encoding of an array of bytes.
        public static string Encode(byte[] data, int start = 0)
        {
            return Encode(data, start, data.Length - start);
        }

        // Get the Base-116 encoding of an array of bytes.
        public static string Encode(byte[] data, int start, int length)
        {
            char[] result = null;
            Encode(data, start, length, ref result);
            if (result == null)
            {
                return null;
            }
            return new string(result);
        }

        // Get the Base-116 encoding of an array of bytes. Put the result in
        // 'output' starting at 'outputOffset'
        public static void Encode(byte[] data, int start, int length, ref char[] output, int outputOffset = 0)
        {
            // First, fill in all the 7 character complete 6 byte tuples.
            int resultLength = (length / 6) * 7;                                // 7 characters for every 6 bytes.
            int cleanLength = start + ((length / 6) * 6);                       // the length of parts complete in 6 bytes.
            // For a trailing group of r bytes (1 to 5) this is 6 - r, the number of low-order
            // characters left out. For example, length 8 gives r = 2, remainderCount 4, a
            // 3-character tail and 10 characters in all.
            int remainderCount = length != (cleanLength - start) ? (cleanLength - start + 6) - length : 0;
            // Any array passed in is replaced, and the slots before outputOffset stay '\0'.
            output = new char[resultLength + (remainderCount <= 0 ? 0 : 7 - remainderCount) + outputOffset];
            int i = start;
            int o = outputOffset;
            while (i < cleanLength)
            {
                AppendValue(output, o, 7, data[i], data[i + 1], data[i + 2], data[i + 3], data[i + 4], data[i + 5]);
                i += 6;
                o += 7;
            }

            if (i < start + length)
            {
                // Missing bytes are padded with zero, and b5 is always zero because a tail holds
                // at most 5 bytes. Only the top r + 1 digits are stored.
                AppendValue(output, o, 7 - remainderCount, data[i],
                                                        i + 1 >= (start + length) ? (byte)0 : data[i + 1],
                                                        i + 2 >= (start + length) ? (byte)0 : data[i + 2],
                                                        i + 3 >= (start + length) ? (byte)0 : data[i + 3],
                                                        i + 4 >= (start + length) ? (byte)0 : data[i + 4],
                                                        0);
            }
        }

        // Append a segment of characters to 'result', starting at 'start', extending for 'length' characters (which must be <= 7), representing
        // the 6-byte value b0#b1#b2#b3#b4#b5 (# are concatenations)
        private static void AppendValue(char[] result, int start, int length, byte b0, byte b1, byte b2, byte b3, byte b4, byte b5)
        {
            // Packs the bytes big-endian into 48 bits. 116^7 (about 2.83e14) exceeds 2^48, so
            // seven digits always suffice.
            ulong work = ((ulong)b0 << 40) |
                         ((ulong)b1 << 32) |
                         ((ulong)b2 << 24) |
                         ((ulong)b3 << 16) |
                         ((ulong)b4 << 8) |
                          (ulong)b5;
            // Digits come out least significant first and are filled from the right. For a short
            // tail, only the leading, most significant digits land in the output.
            for (int i=6; i>=0; --i)
            {
                if (i < length)
                    result[start+i] = (char)((ushort)(work % 116) + 11);
                work /= 116;
            }
        }

        // Decode a Base-116 encoding.  0-based start and length specify the portion of 'str'
        // to be decoded.
        public static byte[] Decode(string str, int start = 0)
        {
            return Decode(str, start, str.Length - start);
        }

        // Decode a Base-116 encoding.  0-based start and length specify the portion of 'str'
        // to be decoded.
        public static byte[] Decode(string str, int start, int length)
        {
            // first, check all the characters in the array to make sure they're in the legal Base116 range.
            for (int i=start; i<start+length; ++i)
            {
                char c = str[i];
                if (c < startChar || c > maxChar)
                {
                    throw new FormatException("Invalid character " + (int)c + "('" + c + "') at index " + i);
                }
            }

            // 7 bytes in the string for every 6 bytes in the result.
            int completeTuples = length / 7;

            int resultLength;
            if ((completeTuples * 7) < length)
            {
                // A trailing group of n characters carries n - 1 bytes, mirroring the r + 1
                // characters Encode writes for r bytes.
                resultLength = (completeTuples * 6) + (length % 7) - 1;
            }
            else
            {
                resultLength = completeTuples * 6;
            }

            byte[] result = new byte[resultLength];

            int o = 0;
            int i0 = start;
            int loopEnd = start + (completeTuples * 7);
            while (i0 < loopEnd)
            {
                DecodeValue(result, o, 6, str[i0], str[i0 + 1], str[i0 + 2], str[i0 + 3], str[i0 + 4], str[i0 + 5], str[i0 + 6]);
                i0 += 7;
                o += 6;
            }

            if ((completeTuples * 7) < length)
            {
                // We have 'missing' characters at the end - these can be filled in with any value since they are representing
                // padding, so we just fill in with the high value.
                int remaining = length - (completeTuples * 7);
                // The dropped digits are filled with the top digit. This makes the decoded value
                // at least the zero-padded original and less than it plus 116^k, which is below
                // 256^k for k dropped digits. So the kept leading bytes come out unchanged and the
                // total stays under 2^48.
                DecodeValue(result, o, remaining - 1, str[i0],
                                                        (i0 + 1 >= start+length) ? maxChar : str[i0 + 1],
                                                        (i0 + 2 >= start + length) ? maxChar : str[i0 + 2],
                                                        (i0 + 3 >= start + length) ? maxChar : str[i0 + 3],
                                                        (i0 + 4 >= start + length) ? maxChar : str[i0 + 4],
                                                        (i0 + 5 >= start + length) ? maxChar : str[i0 + 5],
                                                        maxChar
                                                        );
            }
            return result;
        }

        // Decode a tuple of 7 decoded values to 6 bytes, placing the result in output at 'start', writing up to 6 bytes or 'length', which must be <= 6.
        public static void DecodeValue(byte[] output, int start, int length, char c0, char c1, char c2, char c3, char c4, char c5, char c6)
        {
            // Rebuilds the base-116 number most significant digit first. The largest result, 116^7
            // - 1, fits easily in a ulong.
            ulong work = (ulong)(c0 - 11);
            work = (work * 116) + (ulong)(c1 - 11);
            work = (work * 116) + (ulong)(c2 - 11);
            work = (work * 116) + (ulong)(c3 - 11);
            work = (work * 116) + (ulong)(c4 - 11);
            work = (work * 116) + (ulong)(c5 - 11);
            work = (work * 116) + (ulong)(c6 - 11);

            // The maximum value is 2^48 - 1
            if (work > 281474976710655)
            {
                // Seven digits can express about 0.4% more values than 48 bits. Encode never
                // produces those sequences, so they are rejected here.
                throw new FormatException("String contains invalid sequence: \"" + c0 + c1 + c2 + c3 + c4 + c5 + c6 + "\", corresponding to " + work + " which is larger than " + 281474976710655);
            }

            // Bytes are taken big-endian to match AppendValue. output[start] is written whatever
            // 'length' is.
            output[start + 0] = (byte)(work >> 40);
            if (length > 1)
                output[start + 1] = (byte)(work >> 32);
            if (length > 2)
                output[start + 2] = (byte)(work >> 24);
            if (length > 3)
                output[start + 3] = (byte)(work >> 16);
            if (length > 4)
                output[start + 4] = (byte)(work >> 8);
            if (length > 5)
                output[start + 5] = (byte)work;
        }
    }
}
