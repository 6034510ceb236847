/*
 * Bootloading erase command, group function 16. It carries a start address and a stop address as
 * two 4-byte values in BitConverter's host byte order after the base header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class BootloadingErasePg : BootloadingPgBase
    {
        public uint StartAddress { get; set; }
        public uint StopAddress { get; set; }

        public BootloadingErasePg()
        {
            GroupFunction = 16;
        }

        protected override IEnumerable<byte> ToBytes()
        {
            return base.ToBytes()
                .Concat(BitConverter.GetBytes(StartAddress))
                .Concat(BitConverter.GetBytes(StopAddress));
        }

        protected override int Populate(byte[] data)
        {
            var count = base.Populate(data);
            StartAddress = BitConverter.ToUInt32(data, count);
            // StopAddress sits four bytes after StartAddress. The method returns data.Length, so
            // any bytes past these eight count as consumed.
            StopAddress = BitConverter.ToUInt32(data, count + 4);
            return data.Length;
        }
        public override IKeyValueCollection GetKeyValues()
        {
            var result = base.GetKeyValues();
            result.Add(nameof(StartAddress), $"{StartAddress}");
            result.Add(nameof(StopAddress), $"{StopAddress}");
            return result;
        }
        public override string GetName() { return "EvveTra Bootloading: Erase"; }
    }
}
