/*
 * Models the Setup message of a bootloading exchange on PGN 126720, marked by group function 1.
 * Its 30 bytes after the BootloadingPgBase header describe the file being sent: access, file type,
 * target, product code, total size, transfer protocol, start, key, timeout, checksum and password.
 * Populate and ToBytes walk the same fields in the same order, so the two stay symmetric.
 * GetKeyValues extends the base listing with most of the fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading;
using EvveTra.Can.J1939;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra {
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class BootloadingSetupPg : BootloadingPgBase {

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
        
    	public BootloadingSetupPg() {
			GroupFunction = 1;
    	}

        protected override int Populate(byte[] data) {

			// All field offsets below are added to the index the base returns after consuming its
			// header bytes.
			int offset = base.Populate(data);

            // The enum casts accept any byte value without checking it against the defined
            // members.
            Access = (AccessType)data[offset];
            FileType = (BootloaderFileType)data[offset + 1];
            TargetUC = (BootloaderTargetUC)data[offset + 2];
            BootloaderFileProductCode = BitConverter.ToUInt16(data, offset + 3);
            // The product code is a 2-byte field, so the size starts at 5 rather than 4.
            // Everything from byte 10 onward is 4-byte aligned to the block start.
            TotalFlashFileSize = BitConverter.ToUInt32(data, offset + 5);
            TransferProtocol = (BootloaderTransferProtocol)data[offset + 9];
            ApplicationStart = BitConverter.ToUInt32(data, offset + 10);
            EncryptionKey = BitConverter.ToUInt32(data, offset + 14);
            TimeOut = BitConverter.ToUInt32(data, offset + 18);
            CRC32Checksum = BitConverter.ToUInt32(data, offset + 22);
            // This is the only place Password is assigned, because its setter is private. Input
            // shorter than offset + 30 bytes causes an exception here or earlier.
            Password = BitConverter.ToUInt32(data, offset + 26);

            // The field widths add up to 30 bytes (1+1+1+2+4+1+4×5), which is where any following
            // data would begin.
            return offset + 30;
        }

        public override IKeyValueCollection GetKeyValues() {
            var result = base.GetKeyValues();

            // EncryptionKey and Password are left out of the listing; the other nine fields appear
            // in wire order.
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

        protected override IEnumerable<byte> ToBytes() {
            // Changing the order or width of any field here requires the same change in Populate,
            // or round trips will shift every later field.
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
            return "EvveTra Bootloading: Setup";
        }
    }
}
