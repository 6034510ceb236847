/*
 * Models the ISO Request, a single-frame message that names another parameter group by its 24-bit
 * PGN. GetData writes the PGN as three bytes, low byte first, and SetData and field 1 read them
 * back. Any other field number throws ArgumentException.
 */
using EvveTra.Can.J1939.Pgns;
using EvveTra.Can.Messaging;
using System;

namespace EvveTra.Can.J1939.Pgns
{
    /// <summary>
    /// ISO Request (SAE J1939) - Global message for querying a pg.
    /// Pgn 59392 | SPN | Data Bytes |SP Len| Resolution | Data Range | Start Posn | Message Name
    /// ----------| ----|:-----------|-----:|:----------:| ----------:| ----------:|------------
    ///           | 2021| byte: 1 bit |3 bits| - | - | bit 1  | Of no significance
    ///           |  159| byte: 1 Bytes|3 Octets| - | - | bit 1  | Parameter Group Number
    /// </summary>
    [ParameterGroup(ParameterGroupNumber.IsoRequest)]
    public class IsoRequestPg : J1939ParameterGroupBase
    {
        public int RequestedPgn { get; set; }

        /// <summary>
        /// Must be single frame.
        /// </summary>
        public override bool IsSingleFrame => true;

        public override Priority DefaultPriority => Priority.Lowest;

        public override byte[] GetData()
        {
            // Example: RequestedPgn 65240 (0xFED8) gives 0xD8, 0xFE, 0x00. Bits above the 24th are
            // dropped.
            return new byte[]
            {
                (byte) RequestedPgn,
                (byte) (RequestedPgn >> 8),
                (byte) (RequestedPgn >> 16)
            };
        }

        public override void SetData(byte[] data)
        {
            // Needs at least 3 bytes; bytes past the third are ignored.
            RequestedPgn = (data[2] << 16) | data[1] << 8 | data[0];
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var keyValues = new KeyValueCollection();
            keyValues.Add("RequestedPgn", $"{RequestedPgn}");
            return keyValues;
        }

        public override string GetName() => "ISO Request";

        public override int GetFieldSize(int fieldNumber)
        {
            if (fieldNumber == 1)
            {
                // The size is in bits: three bytes make 24.
                return 24;
            }

            throw new ArgumentException($"FieldNumber: {fieldNumber} does not exists");
        }

        public override object GetFieldValue(int fieldNumber)
        {
            if (fieldNumber == 1)
            {
                return RequestedPgn;
            }

            throw new ArgumentException($"FieldNumber: {fieldNumber} does not exists");
        }

        public override bool SetFieldValue(int fieldNumber, byte[] data)
        {
            if (fieldNumber == 1)
            {
                // Uses the same decoding as SetData, so data must hold at least 3 bytes.
                RequestedPgn = (data[2] << 16) | data[1] << 8 | data[0];
            }
            else
            {
                throw new ArgumentException($"FieldNumber: {fieldNumber} does not exists");
            }

            return true;
        }
    }
}
