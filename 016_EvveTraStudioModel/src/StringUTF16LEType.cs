/*
 * Variable-length string data type encoded as UTF-16LE, with a two-byte prefix before the text.
 * Validation limits the character count to MaxLength. GetBytes and GetByteCount agree on the
 * prefixed size, and equality and hashing use MaxLength alone.
 */
using System;
using System.Linq;
using System.Text;

namespace EvveTra.Studio.Model
{
    public class StringUTF16LEType : DataType
    {
        public StringUTF16LEType() : this(32)
        {
        }

        public StringUTF16LEType(int length)
            : base("String UTF-16LE")
        {
            MaxLength = length;
        }

        /// <summary>
        /// Size depends on the value, so there is no fixed bit count; use GetByteCount for a given
        /// string.
        /// </summary>
        public override int NrBits => throw new NotSupportedException();
        
        public override bool IsDynamicLength => true;
        
        public int MaxLength { get; set; }

        public override bool Validate(object value)
        {
            // Counts UTF-16 characters, not bytes, against MaxLength.
            return value is string && ((string)value).Length <= MaxLength;
        }

        public static Encoding DefaultEncoding = Encoding.Unicode;

        public override byte[] GetBytes(object o) {
            var str = DefaultEncoding.GetBytes((string) o);

            // The first prefix byte is the encoded length plus two, the second is zero: "ab"
            // encodes to 4 bytes, giving {6, 0} followed by those 4, 6 bytes in all.
            return (new byte[] {(byte) (str.Length + 2), 0}).Concat(str).ToArray();
        }

        public override int GetByteCount(object o)
        {
            // A null value counts as the two prefix bytes alone.
            if (o == null)
                return 2;

            return DefaultEncoding.GetByteCount((string)o) + 2;
        }

        public override object ConvertValue(object value)
        {
            if (Validate(value))
                return Convert.ToString(value);
            else
                return null;
        }

        public override object Clone()
        {
            return new StringUTF16LEType(MaxLength);
        }

        public override bool Equals(DataType x, DataType y)
        {
            if (x is StringUTF16LEType && y is StringUTF16LEType)
            {
                var xStr = x as StringUTF16LEType;
                var yStr = y as StringUTF16LEType;
                if (xStr != null && yStr != null)
                    return xStr.MaxLength == yStr.MaxLength;
            }
            return false;
        }

        public override int GetHashCode(DataType obj)
        {
            if (obj is StringUTF16LEType)
            {
                var str = obj as StringUTF16LEType;
                // MaxLength alone is hashed, matching Equals.
                return str.MaxLength.GetHashCode();
            }

            return base.GetHashCode(obj);
        }
    }
}
