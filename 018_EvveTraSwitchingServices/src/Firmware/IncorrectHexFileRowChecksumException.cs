/*
 * Raised when a HEX line's stored checksum differs from the computed one, carrying the row, both
 * checksums and the file path.
 */
using System;

namespace EvveTra.Switching.Services.Firmware;

public class IncorrectHexFileRowChecksumException : ApplicationException
{
    /// <summary>
    /// This form leaves RowNumber and both checksums 0 and FileName null.
    /// </summary>
    public IncorrectHexFileRowChecksumException(string message) : base(message)
    {
        
    }

    /// <summary>
    /// This form sets no message, so Message falls back to the base default.
    /// </summary>
    public IncorrectHexFileRowChecksumException(int rowNumber, byte expectedChecksum, byte actualChecksum, string fileName)
    {
        RowNumber = rowNumber;
        ExpectedChecksum = expectedChecksum;
        ActualChecksum = actualChecksum;
        FileName = fileName;
    }

    public int RowNumber { get; private set; }
    public byte ExpectedChecksum { get; private set; }
    public byte ActualChecksum { get; private set; }
    public string FileName { get; private set; }
}
