/*
 * Keeps a DC channel's control bytes after the base fields as an opaque array, which GetData
 * writes back unchanged and GetKeyValues shows as comma-separated hex.
 */
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Infrastructure.Text;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    public class UnknownDCOutputControlPart : DCChannelControlPartBase
    {
        public byte[] UnknownControlBytes { get; set; }

        public override int Populate(byte[] data, int controlStartIx)
        {
            var newIndex = base.Populate(data, controlStartIx);
            // Take stops at the end of data, so the array may hold fewer than ControlBytesCount
            // bytes, yet the returned index still advances by the full count.
            UnknownControlBytes = data.Skip(newIndex).Take(ControlBytesCount).ToArray();
            return newIndex + ControlBytesCount;
        }

        public override IEnumerable<byte> GetData()
        {
            return base.GetData().Concat(UnknownControlBytes);
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var basekvs = base.GetKeyValues();
            basekvs.Add(nameof(UnknownControlBytes), StringFormatting.ByteArrayToHexString(UnknownControlBytes, ","));
            return basekvs;
        }

    }
}
