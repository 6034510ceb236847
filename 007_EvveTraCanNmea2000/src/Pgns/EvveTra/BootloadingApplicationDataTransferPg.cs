/*
 * Bootloading data chunk, group function 3. It carries a 4-byte flash page start address, a 2-byte
 * package offset and a 2-byte packet size, each in BitConverter's host byte order, followed by raw
 * bytes. RawData takes everything after those eight bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Infrastructure.Text;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class BootloadingApplicationDataTransferPg : BootloadingPgBase
    {
        public uint FlashPageStartAddress { get; set; }
        public ushort PackageOffset { get; set; }
        public ushort PacketSize { get; set; }

        /// <summary>
        /// RawData has no default value, and Enumerable.Concat throws on null, so it must be set
        /// before serializing.
        /// </summary>
        public byte[] RawData { get; set; }

        public BootloadingApplicationDataTransferPg()
        {
            GroupFunction = 3;
        }

        protected override IEnumerable<byte> ToBytes()
        {
            return base.ToBytes()
                .Concat(BitConverter.GetBytes(FlashPageStartAddress))
                .Concat(BitConverter.GetBytes(PackageOffset))
                .Concat(BitConverter.GetBytes(PacketSize))
                .Concat(RawData);
        }

        protected override int Populate(byte[] data)
        {
            var count = base.Populate(data);
            FlashPageStartAddress = BitConverter.ToUInt32(data, count);
            PackageOffset = BitConverter.ToUInt16(data, count + 4);
            PacketSize = BitConverter.ToUInt16(data, count + 6);
            // Skip copies the tail into a new array: with a 20-byte input and count 6, RawData
            // gets 6 bytes. Its length is not compared with PacketSize.
            RawData = data.Skip(count + 8).ToArray();
            return data.Length;
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var result = base.GetKeyValues();
            result.Add(nameof(FlashPageStartAddress), $"{FlashPageStartAddress}");
            result.Add(nameof(PackageOffset), $"{PackageOffset}");
            result.Add(nameof(PacketSize), $"{PacketSize}");
            result.Add(nameof(RawData), RawData.ByteArrayToHexString(","));
            return result;
        }
        public override string GetName() { return "EvveTra Bootloading: Application Data Tansfer"; }
    }
}
