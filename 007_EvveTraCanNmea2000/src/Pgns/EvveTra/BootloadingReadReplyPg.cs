using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading;
using EvveTra.Can.J1939;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra {
    /// <summary>
    /// Message on PGN 126720 with group function 144. It has the same 12-byte body as the message
    /// with group function 145.
    /// </summary>
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class BootloadingReadReplyPg : BootloadingPgBase {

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
    	/// 144 tells this message apart from the message using 145, which has an identical body.
    	/// </summary>
    	public BootloadingReadReplyPg() {
			GroupFunction = 144;
    	}
        protected override IEnumerable<byte> ToBytes() {
            return base.ToBytes()
                .Concat(BitConverter.GetBytes(StartAddress))
                .Concat(BitConverter.GetBytes(Length))
                .Concat(BitConverter.GetBytes(Password));
        }

        /// <summary>
        /// Expects at least offset + 12 bytes: StartAddress, Length and Password, each 4 bytes, in
        /// that order.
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
			return "EvveTra Bootloading: Read";
		}
    }
}
