/*
 * Bootloading header sent before application data, group function 4. It carries an access type
 * byte, then the flash page start address and the access security code as 4-byte values in
 * BitConverter's host byte order: nine bytes after the base header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class BootloadingApplicationDataTransferHeaderPg : BootloadingPgBase
    {
        public AccessType Access { get; set; }
        public uint FlashPageStartAddress { get; set; }
        public uint AccessSecurityCode { get; set; }
        public BootloadingApplicationDataTransferHeaderPg()
        {
            GroupFunction = 4;
        }

        protected override IEnumerable<byte> ToBytes()
        {
            return base.ToBytes()
                .Concat(new[] { (byte)Access })
                .Concat(BitConverter.GetBytes(FlashPageStartAddress))
                .Concat(BitConverter.GetBytes(AccessSecurityCode));
        }

        protected override int Populate(byte[] data)
        {
            var count = base.Populate(data);
            Access = (AccessType) (data[count]);
            // Offsets follow the one-byte Access field: the address is at count+1 to count+4 and
            // the code at count+5 to count+8. BitConverter.ToUInt32 throws if fewer than four
            // bytes remain.
            FlashPageStartAddress = BitConverter.ToUInt32(data, count + 1);
            AccessSecurityCode = BitConverter.ToUInt32(data, count + 5);
            // Returns data.Length, so any bytes after the code count as consumed.
            return data.Length;
        }
        
        public override IKeyValueCollection GetKeyValues()
        {
            var result = base.GetKeyValues();
            result.Add(nameof(Access), $"{Access}");
            result.Add(nameof(FlashPageStartAddress), $"{FlashPageStartAddress}");
            return result;
        }
        public override string GetName() { return "EvveTra Bootloading: Application Data Transfer Header"; }
    }
}
