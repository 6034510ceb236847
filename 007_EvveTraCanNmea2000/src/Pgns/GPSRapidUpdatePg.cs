/*
 * Converts the GPS rapid update parameter group between latitude and longitude in degrees and an
 * eight-byte payload holding two signed 32-bit counts of 1e-7 degree. The private Int64 fields are
 * shared by the degree properties, by GetData/SetData, and by the field-number methods, which work
 * on the raw counts.
 */
using System;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup(ParameterGroupNumber.GpsRapidUpdate)]
    public class GpsRapidUpdatePg : J1939ParameterGroupBase
    {
        private Int64 _latitude;
        private Int64 _longitude;

        public Double Latitude
        {
            get { return _latitude * 1e-7; }
            // Convert.ToInt64 rounds to the nearest count; 45.5° becomes 455000000.
            set { _latitude = Convert.ToInt64(value / 1e-7); }
        }

        public Double Longitude
        {
            get { return _longitude * 1e-7; }
            set { _longitude = Convert.ToInt64(value / 1e-7); }
        }

        /// <summary>
        /// Only the low 32 bits of each count are sent, low byte first, so 455000000 (0x1B1EBFC0)
        /// goes out as 0xC0, 0xBF, 0x1E, 0x1B.
        /// </summary>
        public override byte[] GetData() => new[]
        {
            (byte) _latitude,
            (byte) (_latitude >> 8),
            (byte) (_latitude >> 16),
            (byte) (_latitude >> 24),
            (byte) _longitude,
            (byte) (_longitude >> 8),
            (byte) (_longitude >> 16),
            (byte) (_longitude >> 24)
        };

        public override void SetData(byte[] data)
        {
            // The OR is evaluated as a 32-bit int, so a set top bit gives a negative value that
            // stays negative when widened to Int64; this is how southern and western positions
            // decode.
            _latitude = (data[3] << 24) | (data[2] << 16) | (data[1] << 8) | data[0];
            _longitude = (data[7] << 24) | (data[6] << 16) | (data[5] << 8) | data[4];
        }

        public override int GetFieldSize(int fieldNumber) =>
            fieldNumber >= 1 && fieldNumber <= 2
                ? 4
                : throw new ArgumentException($"Invalid fieldNumber {fieldNumber}");

        /// <summary>
        /// Returns raw 1e-7 degree counts, not degrees.
        /// </summary>
        public override dynamic GetFieldValue(int fieldNumber)
        {
            switch (fieldNumber)
            {
                case 1:
                    return _latitude;
                case 2:
                    return _longitude;
                default:
                    throw new ArgumentException($"Invalid fieldNumber {fieldNumber}");
            }
        }

        /// <summary>
        /// Each field takes four little-endian bytes; an unknown field number throws instead of
        /// returning false.
        /// </summary>
        public override bool SetFieldValue(int fieldNumber, byte[] data)
        {
            switch (fieldNumber)
            {
                case 1:
                    _latitude = (data[3] << 24) | (data[2] << 16) | (data[1] << 8) | data[0];
                    break;
                case 2:
                    _longitude = (data[3] << 24) | (data[2] << 16) | (data[1] << 8) | data[0];
                    break;
                default:
                    throw new ArgumentException($"Invalid fieldNumber {fieldNumber}");
            }

            return true;
        }

        public override IKeyValueCollection GetKeyValues() => new KeyValueCollection
        {
            {nameof(Latitude), $"{Latitude}"},
            {nameof(Longitude), $"{Longitude}"}
        };

        public override string GetName() => "GPS Rapid Update";

        public override Priority DefaultPriority { get; } = Priority.Priority2;

        public override bool IsSingleFrame { get; } = true;
    }
}
