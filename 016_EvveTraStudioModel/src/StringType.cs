/*
 * Fixed-length string data type encoded as ISO-8859-1. The maximum character count sets both
 * validation and bit size, and equality and hashing compare only that length.
 */
using System;
using System.Text;

namespace EvveTra.Studio.Model
{
    public class StringType : DataType
    {
        public StringType() :this(32)
        {
        }
        public StringType(int length)
            : base("String")
        {
            Length = length;
        }

        /// <summary>
        /// Eight bits per allowed character, so the default Length of 32 gives 256 bits.
        /// </summary>
        public override int NrBits => Length * 8;
        
        public override bool IsDynamicLength => false;
        
        public int Length { get; set; }

        public override bool Validate(object value)
        {
            // Counts characters against Length; null or a non-string is invalid.
            return value is string && ((string)value).Length <= Length;
        }

        public static Encoding DefaultEncoding = Encoding.GetEncoding("ISO-8859-1");

        public override byte[] GetBytes(object o) {
            return DefaultEncoding.GetBytes((string)o);
        }

        public override int GetByteCount(object o)
        {
            return DefaultEncoding.GetByteCount((string)o);
        }

        public override object ConvertValue(object value)
        {
            // An invalid value, such as a 40-character string for Length 32, converts to null
            // rather than being truncated.
            if (Validate(value))
                return Convert.ToString(value);
            else
                return null;
        }

        public override object Clone()
        {
            return new StringType(Length);
        }

        public override bool Equals(DataType x, DataType y)
        {
            if (x is StringType && y is StringType) {
                var xStr = x as StringType;
                var yStr = y as StringType;
                if(xStr != null && yStr!=null)
                    return xStr.Length == yStr.Length;
            }
            return false;
        }

        public override int GetHashCode(DataType obj)
        {
            if (obj is StringType) {
                var str = obj as StringType; 
                // Gives 8 × Length², e.g. 8192 for Length 32, so equal lengths give equal hashes,
                // as Equals requires.
                return (str.NrBits*str.Length).GetHashCode();
            }

            return base.GetHashCode(obj);
        }
    }
}
