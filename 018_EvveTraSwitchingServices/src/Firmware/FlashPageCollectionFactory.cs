/*
 * Parses an Intel HEX firmware file into a fixed grid of flash pages starting at 0x08000000.
 * CreateFlashPageCollection must first lay out the empty pages and index them by start address,
 * because parsing looks pages up there. It then reads the file as text and checks each record's
 * checksum. Data records go into the page that holds their address. Last, every page between the
 * lowest and highest data page is initialized, so the image has no gaps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvveTra.Can.Nmea2000.Pgns.EvveTra;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading;

namespace EvveTra.Switching.Services.Firmware;

public class FlashPageCollectionFactory
{
    private const char _recordMark = ':';
    private const uint _flashMemoryBaseAddress = 0x08000000;
    /// <summary>
    /// A data address past the last of these pages matches no page, so GetFlashPageStartAddress
    /// throws.
    /// </summary>
    private const int _maxNumberOfFlashPages = 2048;

    private readonly Dictionary<uint, FlashPage> _flashPageByStartAddress = new Dictionary<uint, FlashPage>();
    private readonly FlashPageCollection _flashPageCollection = new FlashPageCollection();

    private string _binaryFileContent;
    private readonly string _firmwarePath;

    public static FlashPageCollection Create(string firmwarePath)
    {
        var creator = new FlashPageCollectionFactory(firmwarePath);
        return creator.CreateFlashPageCollection();
    }

    private FlashPageCollectionFactory(string firmwarePath)
    {
        _firmwarePath = firmwarePath;
    }

    public FlashPageCollection CreateFlashPageCollection()
    {
        CreateEmptyFlashPages();
        GetBinaryFileContent();
        ParseIntelHexData();

        return _flashPageCollection;
    }

    private void CreateEmptyFlashPages()
    {
        for (var i = 0; i < _maxNumberOfFlashPages; i++)
        {
            // Page i starts at 0x08000000 + i * FlashPage.FlashPageSize (2048), so page 2 starts
            // at 0x08001000.
            var startAddress = (uint)(_flashMemoryBaseAddress + i * FlashPage.FlashPageSize);
            var flashPage = new FlashPage(startAddress);
            _flashPageCollection.AddFlashPage(flashPage);
            _flashPageByStartAddress.Add(startAddress, flashPage);
        }
    }

    private void GetBinaryFileContent()
    {
        using var fileStream = new FileStream(_firmwarePath, FileMode.Open);
        using var streamReader = new StreamReader(fileStream);
        _binaryFileContent = streamReader.ReadToEnd();
    }

    private void ParseIntelHexData()
    {
        // With CRLF line endings the trailing '\r' sits after the checksum, outside every
        // fixed-offset field, so it is never read.
        var records = _binaryFileContent.Split(new[] {"\n"}, StringSplitOptions.RemoveEmptyEntries);

        // Bits 16 to 31 of every data address; stays 0 until an extended linear address record
        // appears.
        var upperAddress = 0U;

        var recordMarkOffset = 0;
        for (var i = 0; i < records.Length; i++)
        {
            var record = records[i];
            if (record[recordMarkOffset] != _recordMark)
                continue;

            // Record layout is ":LLAAAATT", then data, then "CC": length at 1, offset at 3, type
            // at 7, data at 9; length 0x10 means 32 hex data characters.
            var recordLength = HexHelper.ToByte(record.Substring(recordMarkOffset + 1, 2));
            var loadOffset = HexHelper.ToByteArray(record.Substring(recordMarkOffset + 3, 4));
            var data = HexHelper.ToByteArray(record.Substring(recordMarkOffset + 9, recordLength * 2));

            var checksum = HexHelper.ToByte(record.Substring(recordMarkOffset + 9 + recordLength * 2, 2));
            var calculatedChecksum = CalculateChecksum(recordLength, loadOffset, (IntelHexRecordType) HexHelper.ToByte(record.Substring(recordMarkOffset + 7, 2)), data);

            // The row number counts non-empty lines, so blank lines in the file shift it.
            if (checksum != calculatedChecksum)
                throw new IncorrectHexFileRowChecksumException(i + 1, calculatedChecksum, checksum, _firmwarePath);

            var type = (IntelHexRecordType) HexHelper.ToByte(record.Substring(recordMarkOffset + 7, 2));

            if (type == IntelHexRecordType.DataRecord)
            {
                // Offset bytes 0x12, 0x34 under upper address 0x0800 give physical address
                // 0x08001234.
                var address = (uint) loadOffset[0] << 8 | loadOffset[1];
                var physicalAddress = (upperAddress << 16) | address;

                var flashPageStartAddress = GetFlashPageStartAddress(physicalAddress);

                var flashPage = _flashPageByStartAddress[flashPageStartAddress];
                flashPage.InitializeData();
                flashPage.InsertData(physicalAddress, data);
            }
            else if (type == IntelHexRecordType.ExtendedLinearAddressRecord)
            {
                // The first two data bytes set the upper address for every following data record,
                // so 08 00 gives 0x08000000.
                upperAddress = (uint) data[0] << 8 | data[1];
            }
        }

        // A page's StopAddress is exclusive, so this fill reaches the last data page. It throws if
        // the file had no data records.
        for (var address = _flashPageCollection.StartAddress;
            address < _flashPageCollection.StopAddress;
            address += FlashPage.FlashPageSize)
        {
            _flashPageByStartAddress[address].InitializeData();
        }
    }

    private uint GetFlashPageStartAddress(uint address)
    {
        // Single throws when no page, or more than one page, contains the address.
        return _flashPageCollection.FlashPages.Single(fp => fp.StartAddress <= address && fp.StopAddress > address).StartAddress;
    }

    private static byte CalculateChecksum(byte recordLength, byte[] loadOffset, IntelHexRecordType recordType, byte[] data)
    {
        // Two's complement of the byte sum: ":020000040800" sums to 0x0E, giving 0xF2. First() is
        // the low byte on little-endian machines.
        return BitConverter.GetBytes(~(recordLength + loadOffset.Sum(b => b) + (int) recordType + data.Sum(b => b)) + 1).First();
    }
    
}
