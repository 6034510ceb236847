using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    /// <summary>
    /// Base of the EvveTra groups whose first payload byte (byte 10, which the resolver reads) is
    /// the group function that picks the message within its EvveTra PGN. Subclasses set it in
    /// their constructor and read their fields after it.
    /// </summary>
    public abstract class EvveTraGroupFunctionPgBase : EvveTraProprietaryFastpacketPgBase
    {
        public byte GroupFunction { get; set; }

        protected override IEnumerable<byte> ToBytes()
        {
            return base.ToBytes().Concat(new[] { GroupFunction });
        }

        protected override int Populate(byte[] data)
        {
            var count = base.Populate(data);
            GroupFunction = data[count];
            return count + 1;
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var result = base.GetKeyValues();
            result.Add(nameof(GroupFunction), $"{GroupFunction}");
            return result;
        }
    }
}
