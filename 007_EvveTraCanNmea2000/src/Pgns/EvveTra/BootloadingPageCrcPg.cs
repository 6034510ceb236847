/*
 * Bootloading page CRC, group function 5. It carries a 4-byte page start address, a 2-byte data
 * size and a 4-byte reference CRC32, each in BitConverter's host byte order: ten bytes after the
 * base header. The properties have private setters, so they change only inside the class, through
 * Populate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class BootloadingPageCrcPg : BootloadingPgBase
    {
        public uint PageStartAddress { get; private set; }
        public ushort DataSize { get; private set; }
        public uint ReferenceCRC32 { get; private set; }

        public BootloadingPageCrcPg()
        {
            GroupFunction = 5;
        }

        protected override IEnumerable<byte> ToBytes()
        {
            return base.ToBytes()
                .Concat(BitConverter.GetBytes(PageStartAddress))
                .Concat(BitConverter.GetBytes(DataSize))
                .Concat(BitConverter.GetBytes(ReferenceCRC32));
        }

        protected override int Populate(byte[] data)
        {
            var count = base.Populate(data);
            PageStartAddress = BitConverter.ToUInt32(data, count);
            DataSize = BitConverter.ToUInt16(data, count + 4);
            ReferenceCRC32 = BitConverter.ToUInt32(data, count + 6);
            // Returns the offset just past the ten bytes rather than data.Length, so bytes after
            // the CRC are not consumed.
            return count + 10;
        }
        
        public override IKeyValueCollection GetKeyValues()
        {
            var result = base.GetKeyValues();
            result.Add(nameof(PageStartAddress), $"{PageStartAddress}");
            result.Add(nameof(DataSize), $"{DataSize}");
            result.Add(nameof(ReferenceCRC32), $"{ReferenceCRC32}");
            return result;
        }

        public override string GetName() { return "EvveTra Bootloading: Page CRC"; }
    }
}
