using System;
using System.Collections;
using System.Text;

namespace EvveTra.Can.Nmea2000
{
    /// <summary>
    /// Bit and byte conversions of the NMEA 2000 fields, which are sent least significant byte
    /// and bit first.
    /// </summary>
    public static class BitHelper
    {
        /// <summary>
        /// The field value (a number, an enum, text or bytes) as ceil(sizeInBits / 8) bytes, least
        /// significant byte first (text as its ASCII bytes), with the bits above sizeInBits
        /// cleared.
        /// </summary>
        public static byte[] GetBytes(object fieldValue, int sizeInBits)
        {
            var length = sizeInBits / 8 + (sizeInBits % 8 > 0 ? 1 : 0);
            var bytes = new byte[length];
            if (fieldValue is string text)
            {
                fieldValue = Encoding.ASCII.GetBytes(text);
            }
            if (fieldValue is byte[] array)
            {
                Array.Copy(array, bytes, Math.Min(array.Length, length));
            }
            else
            {
                var value = Convert.ToUInt64(fieldValue is Enum ? Convert.ChangeType(fieldValue, Enum.GetUnderlyingType(fieldValue.GetType())) : fieldValue);
                for (var i = 0; i < length && i < 8; i++)
                {
                    bytes[i] = (byte)(value >> (8 * i));
                }
            }
            return ApplyBitMask(bytes, sizeInBits);
        }

        /// <summary>
        /// Clears the bits above sizeInBits; the array itself is changed and returned.
        /// </summary>
        public static byte[] ApplyBitMask(this byte[] data, int sizeInBits)
        {
            for (var i = 0; i < data.Length; i++)
            {
                var bitsInByte = sizeInBits - 8 * i;
                if (bitsInByte <= 0)
                {
                    data[i] = 0;
                }
                else if (bitsInByte < 8)
                {
                    data[i] &= (byte)((1 << bitsInByte) - 1);
                }
            }
            return data;
        }

        /// <summary>
        /// The bits packed into bytes, bit 0 as the least significant bit of the first byte.
        /// </summary>
        public static byte[] ToByteArray(this BitArray bits)
        {
            var bytes = new byte[(bits.Length + 7) / 8];
            bits.CopyTo(bytes, 0);
            return bytes;
        }

        public static ushort ToUInt16Lsb(byte[] data, int index)
        {
            return (ushort)(data[index] | data[index + 1] << 8);
        }
    }
}
