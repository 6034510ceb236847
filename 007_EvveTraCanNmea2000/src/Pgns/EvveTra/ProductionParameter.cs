using System.Collections.Generic;
using System.Linq;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    /// <summary>
    /// One parameter of a set production parameters message: its id byte and value bytes.
    /// </summary>
    public class ProductionParameter
    {
        public ProductionParameter(byte id, byte[] value)
        {
            Id = id;
            Value = value;
        }

        public byte Id { get; }

        public byte[] Value { get; }

        public IEnumerable<byte> GetData()
        {
            return new[] { Id }.Concat(Value);
        }
    }
}
