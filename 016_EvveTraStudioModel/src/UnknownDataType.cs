/*
 * A DataType with zero bits and a fixed length. Only Clone returns a result; the value operations
 * throw NotImplementedException.
 */
using System;

namespace EvveTra.Studio.Model
{
    public class UnknownDataType : DataType
    {
        /// <summary>
        /// Passes null to the base constructor.
        /// </summary>
        public UnknownDataType() : base(null)
        {
        }

        public override int NrBits => 0;

        public override bool IsDynamicLength => false;

        public override bool Validate(object value)
        {
            throw new NotImplementedException();
        }

        public override byte[] GetBytes(object o)
        {
            throw new NotImplementedException();
        }

        public override int GetByteCount(object o)
        {
            throw new NotImplementedException();
        }

        public override object ConvertValue(object value)
        {
            throw new NotImplementedException();
        }

        public override object Clone()
        {
            // Returns a fresh instance because the class holds no members of its own to copy.
            return new UnknownDataType();
        }
    }
}
