/*
 * Models the Programming Complete message of a bootloading exchange carried on PGN 126720. It maps
 * a 30-byte block that follows the header read by BootloadingPgBase onto typed properties.
 * Populate reads that block at the offset the base returns, and ToBytes appends the same fields,
 * in the same order and widths, after the base's bytes. GetKeyValues adds a readable subset to the
 * base's list. Apart from the group function value and the name, the layout is identical to the
 * Setup message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading;
using EvveTra.Can.J1939;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra {
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class BootloadingProgrammingCompletePg : BootloadingPgBase {

    	/// <remarks>
	    /// Order id = 3
	    /// Size = 1
	    /// </remarks>
	    public AccessType Access {get;set;}// Order: 3, Size: 1

	    /// <remarks>
	    /// Order id = 4
	    /// Size = 1
	    /// </remarks>
	    public BootloaderFileType FileType {get;set;}// Order: 4, Size: 1

	    /// <remarks>
	    /// Order id = 5
	    /// Size = 1
	    /// </remarks>
	    public BootloaderTargetUC TargetUC {get;set;}// Order: 5, Size: 1

	    /// <remarks>
	    /// Order id = 6
	    /// Size = 2
	    /// </remarks>
	    public ushort BootloaderFileProductCode {get;set;}// Order: 6, Size: 2

	    /// <remarks>
	    /// Order id = 7
	    /// Size = 4
	    /// </remarks>
	    public uint TotalFlashFileSize {get;set;}// Order: 7, Size: 4

	    /// <remarks>
	    /// Order id = 8
	    /// Size = 1
	    /// </remarks>
	    public BootloaderTransferProtocol TransferProtocol {get;set;}// Order: 8, Size: 1

	    /// <remarks>
	    /// Order id = 9
	    /// Size = 4
	    /// </remarks>
	    public uint ApplicationStart {get;set;}// Order: 9, Size: 4

	    /// <remarks>
	    /// Order id = 10
	    /// Size = 4
	    /// </remarks>
	    public uint EncryptionKey {get;set;}// Order: 10, Size: 4

	    /// <remarks>
	    /// Order id = 11
	    /// Size = 4
	    /// </remarks>
	    public uint TimeOut {get;set;}// Order: 11, Size: 4

	    /// <remarks>
	    /// Order id = 12
	    /// Size = 4
	    /// </remarks>
	    public uint CRC32Checksum {get;set;}// Order: 12, Size: 4

	    /// <remarks>
	    /// Order id = 13
	    /// Size = 4
	    /// Label is empty
	    /// </remarks>
	    public uint Password {get;private set;}// Order: 13, Size: 4
        
    	public BootloadingProgrammingCompletePg() {
			// Each class shown for PGN 126720 sets a different value here, such as 1 for Setup and
			// 17 for Write Page.
			GroupFunction = 128;
    	}

        protected override int Populate(byte[] data) {

			// The base reads its own header first and returns where this message's fields start,
			// so every offset below is relative to it.
			int offset = base.Populate(data);

            Access = (AccessType)data[offset];
            FileType = (BootloaderFileType)data[offset + 1];
            TargetUC = (BootloaderTargetUC)data[offset + 2];
            BootloaderFileProductCode = BitConverter.ToUInt16(data, offset + 3);
            // The layout has three single-byte enums at 0–2, the product code at 3–4, the file
            // size at 5–8 and the protocol at 9. Five 4-byte values follow at 10, 14, 18, 22 and
            // 26. BitConverter uses host byte order, the same order ToBytes writes in.
            TotalFlashFileSize = BitConverter.ToUInt32(data, offset + 5);
            TransferProtocol = (BootloaderTransferProtocol)data[offset + 9];
            ApplicationStart = BitConverter.ToUInt32(data, offset + 10);
            EncryptionKey = BitConverter.ToUInt32(data, offset + 14);
            TimeOut = BitConverter.ToUInt32(data, offset + 18);
            CRC32Checksum = BitConverter.ToUInt32(data, offset + 22);
            // Password has a private setter, so this line is the only way it gets a value; a newly
            // constructed instance writes 0. A buffer shorter than offset + 30 makes these reads
            // throw.
            Password = BitConverter.ToUInt32(data, offset + 26);

            // The block is 3 + 2 + 4 + 1 + 5 × 4 = 30 bytes, so the returned index points just
            // past it.
            return offset + 30;
        }

        /// <summary>
        /// EncryptionKey and Password are not added to this listing, although ToBytes writes both.
        /// </summary>
        public override IKeyValueCollection GetKeyValues() {
            var result = base.GetKeyValues();

            result.Add("Access", $"{Access}");
            result.Add("FileType", $"{FileType}");
            result.Add("TargetUC", $"{TargetUC}");
            result.Add("BootloaderFileProductCode", $"{BootloaderFileProductCode}");
            result.Add("TotalFlashFileSize", $"{TotalFlashFileSize}");
            result.Add("TransferProtocol", $"{TransferProtocol}");
            result.Add("ApplicationStart", $"{ApplicationStart}");
            result.Add("TimeOut", $"{TimeOut}");
            result.Add("CRC32Checksum", $"{CRC32Checksum}");
            return result;
        }

        /// <summary>
        /// The order and widths match Populate exactly, so a written message parses back to the
        /// same values. The chain is lazy and is only built when enumerated.
        /// </summary>
        protected override IEnumerable<byte> ToBytes() {
            return base.ToBytes()
                .Concat(new[] { (byte) Access, (byte) FileType, (byte) TargetUC })
                .Concat(BitConverter.GetBytes(BootloaderFileProductCode))
                .Concat(BitConverter.GetBytes(TotalFlashFileSize))
                .Concat(new[] { (byte) TransferProtocol })
                .Concat(BitConverter.GetBytes(ApplicationStart))
                .Concat(BitConverter.GetBytes(EncryptionKey))
                .Concat(BitConverter.GetBytes(TimeOut))
                .Concat(BitConverter.GetBytes(CRC32Checksum))
                .Concat(BitConverter.GetBytes(Password));
        }

        public override string GetName() {
            return "EvveTra Bootloading: Programming Complete";
        }
    }
}
