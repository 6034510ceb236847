/*
 * Shared header for EvveTra bootloading messages on EvveTra PGN 200100. After the fast-packet
 * header it adds a group function byte and a socket id. Subclasses set GroupFunction in their
 * constructors to choose the command, and Populate overwrites it with the received value.
 */
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    public abstract class BootloadingPgBase : EvveTraProprietaryFastpacketPgBase
    {
        public override int EvveTraPgn { get { return 200100; } }

        public byte GroupFunction { get; set; }
        public byte SocketId { get; set; }
        
        protected override IEnumerable<byte> ToBytes()
        {
            return base.ToBytes().Concat(new byte[]
            {
                GroupFunction,
                SocketId,
            });
        }

        protected override int Populate(byte[] data)
        {
            int count = base.Populate(data);
            GroupFunction = data[count];
            SocketId = data[count + 1];
            // Returns the offset after these two bytes, so subclasses read their own fields from
            // there.
            return count + 2;
        }
        public override IKeyValueCollection GetKeyValues()
        {
            var result = base.GetKeyValues();
            result.Add(nameof(GroupFunction), $"{GroupFunction}");
            result.Add(nameof(SocketId), $"{SocketId}");
            return result;
        }
    }
}
