using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading;
using EvveTra.Can.J1939;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra {
    /// <summary>
    /// Write Page message with group function 17. Its body is 10 bytes: a 4-byte address, a 2-byte
    /// size and a 4-byte CRC.
    /// </summary>
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class BootloadingWritePagePg : BootloadingPgBase {

    	/// <remarks>
	    /// Order id = 3
	    /// Size = 4
	    /// <para>
	    /// Start address command
	    /// </para>
	    /// </remarks>
	    public uint StartAddress {get;set;}// Order: 3, Size: 4

	    /// <remarks>
	    /// Order id = 4
	    /// Size = 2
	    /// <para>
	    /// Number of bytes from flash to calculate the CRC
	    /// </para>
	    /// </remarks>
	    public ushort SizeToCalculateCrcOn {get;set;}// Order: 4, Size: 2

	    /// <remarks>
	    /// Order id = 5
	    /// Size = 4
	    /// <para>
	    /// CRC of the data in the page from start address, in the length given. This is the CRC used for control section.
	    /// </para>
	    /// </remarks>
	    public uint CrcOfDataInPage {get;set;}// Order: 5, Size: 4
        
    	public BootloadingWritePagePg() {
			GroupFunction = 17;
    	}

        protected override IEnumerable<byte> ToBytes() {
            return base.ToBytes()
                .Concat(BitConverter.GetBytes(StartAddress))
                .Concat(BitConverter.GetBytes(SizeToCalculateCrcOn))
                .Concat(BitConverter.GetBytes(CrcOfDataInPage));
        }

        /// <summary>
        /// The CRC starts at offset + 6 because the size field before it is only 2 bytes wide.
        /// Needs at least offset + 10 bytes.
        /// </summary>
        protected override int Populate(byte[] data) {
			int offset = base.Populate(data);
			
			StartAddress = BitConverter.ToUInt32(data, offset);
			SizeToCalculateCrcOn = BitConverter.ToUInt16(data, offset + 4);
			CrcOfDataInPage = BitConverter.ToUInt32(data, offset + 6);

			return offset + 10;
		}

		public override IKeyValueCollection GetKeyValues() {
			var result = base.GetKeyValues();
			result.Add("StartAddress", $"{StartAddress}");
			result.Add("SizeToCalculateCrcOn", $"{SizeToCalculateCrcOn}");
			result.Add("CrcOfDataInPage", $"{CrcOfDataInPage}");

			return result;
		}

		public override string GetName() {
			return "EvveTra Bootloading: Write Page";
		}
    }
}
