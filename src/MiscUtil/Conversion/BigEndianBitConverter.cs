using System;

namespace MiscUtil.Conversion
{
    /// <summary>
    /// Converts bits to bytes and back using big-endian byte order.
    /// </summary>
    public sealed class BigEndianBitConverter : EndianBitConverter
    {
        #region IEndianBitConverter Members

        /// <summary>
        /// Indicates the byte order ("endianness") in which data is converted using this class.
        /// </summary>
        public sealed override bool IsLittleEndian()
        {
            return false;
        }

        public sealed override Endianness Endianness
        {
            get { return Endianness.BigEndian; }
        }

        /// <summary>
        /// Convert a Int64 into a array of Byte.
        /// </summary>
        /// <param name="value">The Int64 to convert.</param>
        /// <param name="bytes">The number of Byte to using for the conversion.</param>
        /// <param name="buffer">The buffer to write the bytes into.</param>
        /// <param name="index">The index to start writing into the buffer.</param>
        protected override void CopyBytesImpl(Int64 value, int bytes, Byte[] buffer, int index)
        {
            // The least significant byte goes to the last position. For 0x0102 with bytes 2 at
            // index 0, buffer[1] = 0x02 and buffer[0] = 0x01. With fewer than 8 bytes only the low
            // bytes are kept. With more than 8, the arithmetic shift fills the leading bytes with
            // 0xff for negative values and 0 otherwise.
            int endIndex = index+bytes-1;
            for (int i=0; i < bytes; i++)
            {
                buffer[endIndex-i] = unchecked((byte)(value & 0xff));
                value = value >> 8;
            }
        }

        /// <summary>
        /// Converts an array of bytes into a Int64.
        /// </summary>
        /// <param name = "buffer">An array of bytes to convert.</param>
        /// <param name = "startIndex">The first index to use.</param>
        /// <param name = "bytesToConvert">The number of bytes to convert.</param>
        /// <returns>A 64-bit signed integer formed by the specified bytes.</returns>
        protected override Int64 FromBytes(Byte[] buffer, int startIndex, int bytesToConvert)
        {
            // The first byte is the most significant: {0x01, 0x02} gives 258. With fewer than 8
            // bytes there is no sign extension, so {0xff} gives 255, not -1. With more than 8, the
            // earliest bytes are shifted out.
            Int64 ret = 0;
            for (int i=0; i < bytesToConvert; i++)
            {
                ret = unchecked((ret << 8) | buffer[startIndex+i]);
            }
            return ret;
        }
        #endregion
    }
}
