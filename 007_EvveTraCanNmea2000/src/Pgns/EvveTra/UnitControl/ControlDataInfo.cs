/*
 * Reads and writes one length-prefixed control entry: a length byte that counts itself, a control
 * id, and the remaining bytes as data. Populate returns the index just after the entry, so a
 * caller can read several entries back to back.
 */
using System;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Infrastructure.Text;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.UnitControl
{
    public class ControlDataInfo
    {
        public byte ControlId { get; set; }
        public byte[] ControlData { get; set; }

        public int Populate(byte[] data, int startIx)
        {
            // Requires room for the length and id bytes at startIx.
            if (startIx < 0 || startIx + 2 > data.Length)
            {
                throw new ArgumentException($"Invalid control data position {startIx}, data length {data.Length}");
            }

            var controlLength = data[startIx];

            if (controlLength < 2)
            {
                throw new ArgumentException($"Invalid control length, expected at least 2, received {controlLength}");
            }

            ControlId = data[startIx + 1];

            var controlDataLength = controlLength - 2; //! info: 2 = Structsize + ControlId.

            // Example: length 4 at index 10 gives ControlId from index 11, data from indexes 12
            // and 13, and a return of 14. If the array ends early, Take returns fewer bytes
            // without error.
            ControlData =
                data.Skip(startIx + 2) // +2 to skip StructSize and ControlId.
                    .Take(controlDataLength)
                    .ToArray();

            return startIx + controlLength;
        }

        /// <summary>
        /// ControlData must be set, by Populate or directly, before this or GetKeyValues is called.
        /// </summary>
        public byte[] GetData()
        {
            var controlLength = (byte) (ControlData.Length + 2); //! info: Length = 2 Bytes (StructSize + ControlId) + Data-Length.

            return new[]
                {
                    controlLength,
                    ControlId
                }
                .Concat(ControlData)
                .ToArray();
        }

        public IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection
            {
                {nameof(ControlId), $"{ControlId}"},
                {nameof(ControlData), $"{ControlData.ToHexString()}"}
            };
        }
    }
}
