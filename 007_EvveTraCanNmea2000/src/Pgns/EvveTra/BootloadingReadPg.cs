using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading;
using EvveTra.Can.J1939;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra {
    /// <summary>
    /// Message on PGN 126720 with group function 145. Its body has three 4-byte fields, 12 bytes in
    /// all.
    /// </summary>
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class BootloadingReadPg : BootloadingPgBase {

    	/// <remarks>
	    /// Order id = 3
	    /// Size = 4
	    /// <para>
	    /// Start address command Consider that instructions address is in word address. Subtract two in the end for real PG address, and the two last bytes of Page address.
	    /// </para>
	    /// </remarks>
	    public uint StartAddress {get;set;}// Order: 3, Size: 4

	    /// <remarks>
	    /// Order id = 4
	    /// Size = 4
	    /// <para>
	    /// Length of the data read initiated by the controller.
	    /// </para>
	    /// </remarks>
	    public uint Length {get;set;}// Order: 4, Size: 4

	    /// <remarks>
	    /// Order id = 5
	    /// Size = 4
	    /// </remarks>
	    public uint Password {get;set;}// Order: 5, Size: 4
        
    	/// <summary>
    	/// 145 is the group function for this message. It shares a layout with the message that
    	/// uses 144.
    	/// </summary>
    	public BootloadingReadPg() {
			GroupFunction = 145;
    	}
        protected override IEnumerable<byte> ToBytes() {
            return base.ToBytes()
                .Concat(BitConverter.GetBytes(StartAddress))
                .Concat(BitConverter.GetBytes(Length))
                .Concat(BitConverter.GetBytes(Password));
        }

        /// <summary>
        /// Expects at least offset + 12 bytes. Fields are read at offset, offset + 4 and offset +
        /// 8, the same order ToBytes writes them.
        /// </summary>
        protected override int Populate(byte[] data) {
			int offset = base.Populate(data);
			
			StartAddress = BitConverter.ToUInt32(data, offset);
			Length = BitConverter.ToUInt32(data, offset + 4);
			Password = BitConverter.ToUInt32(data, offset + 8);

			return offset + 12;
		}

		/// <summary>
		/// Password is not listed, though it is still serialized.
		/// </summary>
		public override IKeyValueCollection GetKeyValues() {
			var result = base.GetKeyValues();
			result.Add("StartAddress", $"{StartAddress}");
			result.Add("Length", $"{Length}");

			return result;
		}

		public override string GetName() {
			return "EvveTra Bootloading: Read Reply";
		}
    }
}
