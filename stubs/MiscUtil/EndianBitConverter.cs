// Stands in for EndianBitConverter and Endianness of MiscUtil's Conversion namespace (outside code, not served):
// the members BigEndianBitConverter overrides, and the conversions of whole integers built on them.
using System;

namespace MiscUtil.Conversion
{
    /// <summary>
    /// Byte order in which data is converted.
    /// </summary>
    public enum Endianness
    {
        LittleEndian,
        BigEndian
    }

    /// <summary>
    /// Converts integers to bytes and back in the byte order of the derived class.
    /// </summary>
    public abstract class EndianBitConverter
    {
        public abstract bool IsLittleEndian();

        public abstract Endianness Endianness { get; }

        protected abstract void CopyBytesImpl(Int64 value, int bytes, Byte[] buffer, int index);

        protected abstract Int64 FromBytes(Byte[] buffer, int startIndex, int bytesToConvert);

        public byte[] GetBytes(int value)
        {
            return GetBytes(value, 4);
        }

        public byte[] GetBytes(long value)
        {
            return GetBytes(value, 8);
        }

        public short ToInt16(byte[] value, int startIndex)
        {
            return unchecked((short)FromBytes(value, startIndex, 2));
        }

        public int ToInt32(byte[] value, int startIndex)
        {
            return unchecked((int)FromBytes(value, startIndex, 4));
        }

        public long ToInt64(byte[] value, int startIndex)
        {
            return FromBytes(value, startIndex, 8);
        }

        byte[] GetBytes(long value, int bytes)
        {
            byte[] buffer = new byte[bytes];
            CopyBytesImpl(value, bytes, buffer, 0);
            return buffer;
        }
    }
}
