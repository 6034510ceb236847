using System;
using System.Collections;
using System.Linq;
using System.Text;

namespace EvveTra.Infrastructure.Text
{
    public static class StringFormatting
    {
        /// <summary>The bytes as two hex digits each, joined by the separator.</summary>
        public static string ByteArrayToHexString(this byte[] data, string separator = " ")
        {
            if (data == null)
            {
                return string.Empty;
            }
            return string.Join(separator, data.Select(b => b.ToString("X2")));
        }

        /// <summary>The bytes as hex digits with nothing between them.</summary>
        public static string ToHexString(this byte[] data)
        {
            return ByteArrayToHexString(data, string.Empty);
        }

        /// <summary>The bits as 0 and 1, the highest index first.</summary>
        public static string ToBinaryString(this BitArray bits)
        {
            var sb = new StringBuilder(bits.Count);
            for (var i = bits.Count - 1; i >= 0; i--)
            {
                sb.Append(bits[i] ? '1' : '0');
            }
            return sb.ToString();
        }

        public static string ToBinaryString(this BitArray[] bitArrays)
        {
            return string.Join(" ", bitArrays.Select(b => b.ToBinaryString()));
        }

        /// <summary>
        /// The string cut to at most maxLength characters; a cut string ends in three fillers.
        /// </summary>
        public static string ToAbbreviatedString(this string s, int maxLength, char filler = '.')
        {
            if (s == null || s.Length <= maxLength)
            {
                return s;
            }
            var keep = System.Math.Max(0, maxLength - 3);
            return s.Substring(0, keep) + new string(filler, maxLength - keep);
        }
    }
}
