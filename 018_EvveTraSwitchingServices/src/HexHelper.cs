/*
 * Provides string extensions that parse hex text two characters per byte. Input must have even
 * length, or the final Substring throws.
 */
namespace EvveTra.Switching.Services
{
    using System;
    using System.Linq;

    public static class HexHelper
    {
        /// <summary>
        /// Single throws unless the text parses to exactly one byte, so only two-character input is
        /// accepted.
        /// </summary>
        public static byte ToByte(this string hexString) => hexString.ToByteArray().Single();

        public static byte[] ToByteArray(this string hexString)
        {
            var length = hexString.Length;
            byte[] bytes = new byte[length / 2];
            for (int i = 0; i < length; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hexString.Substring(i, 2), 16);
            }

            return bytes;
        }
    }
}
