using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading;
using EvveTra.Can.J1939;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra {
    /// <summary>
    /// Run Application message with group function 160. Its body is a 4-byte address followed by a
    /// 1-byte override flag, 5 bytes in all.
    /// </summary>
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public class BootloadingRunApplicationPg : BootloadingPgBase {

    	/// <remarks>
	    /// Order id = 3
	    /// Size = 4
	    /// <para>
	    /// Application Address Address to the application of the Bootloader.
	    /// </para>
	    /// </remarks>
	    public uint ApplicationStartAddress {get;set;}// Order: 3, Size: 4

	    /// <remarks>
	    /// Order id = 4
	    /// Size = 1
	    /// <para>
	    /// If product code, version etc. fails, the application will still start
	    /// </para>
	    /// </remarks>
	    public CommandOverride CommandOverride {get;set;}// Order: 4, Size: 1
        
    	public BootloadingRunApplicationPg() {
			GroupFunction = 160;
    	}

        /// <summary>
        /// The address comes before the override byte, which is the order Populate expects.
        /// </summary>
        protected override IEnumerable<byte> ToBytes() {
            return base.ToBytes()
                .Concat(BitConverter.GetBytes(ApplicationStartAddress))
                .Concat(new[] { (byte) CommandOverride });
        }

        /// <summary>
        /// Needs at least offset + 5 bytes.
        /// </summary>
        protected override int Populate(byte[] data) {
			int offset = base.Populate(data);
			
			ApplicationStartAddress = BitConverter.ToUInt32(data, offset);
			CommandOverride = (CommandOverride) data[offset + 4];

			// Returns the whole buffer length rather than offset + 5, so any trailing bytes count
			// as consumed.
			return data.Length;
		}

		public override IKeyValueCollection GetKeyValues() {
			var result = base.GetKeyValues();
			result.Add("ApplicationStartAddress", $"{ApplicationStartAddress}");
			result.Add("CommandOverride", $"{CommandOverride}");

			return result;
		}

		public override string GetName() {
			return "EvveTra Bootloading: Run Application";
		}
    }
}
