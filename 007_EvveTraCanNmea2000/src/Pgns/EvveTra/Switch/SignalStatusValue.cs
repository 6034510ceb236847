/*
 * Serializes and parses a fixed ten-byte signal status record: size byte, little-endian update
 * identifier, switch type, a flag byte, a format byte and a four-byte little-endian signed value.
 */
using System;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Switch
{
    public class SignalStatusValue : StatusValueBase
    {
        /// <summary>
        /// Fixed for this class; Populate does not read the type byte back.
        /// </summary>
        public override SwitchType SwitchType => global::EvveTra.Can.Nmea2000.Pgns.EvveTra.Switch.SwitchType.SignalValue;

        public override byte StructSize => 10;

        public bool ServiceUnavailable { get; set; }

        public bool FlashSignal { get; set; }

        public byte DataItemFormat { get; set; }

        public int Value { get; set; }

        public override byte[] GetData()
        {
            // ServiceUnavailable goes in bit 7 and FlashSignal in bit 6 of byte 4, with the low
            // six bits zero. Value is written least significant byte first, so 0x12345678 yields
            // 78 56 34 12 in bytes 6 to 9.
            return new[]
            {
                StructSize,
                (byte) StatusUpdateIdentifier,
                (byte) (StatusUpdateIdentifier >> 8),
                (byte) SwitchType,
                (byte) (
                    ((ServiceUnavailable ? 1 : 0) << 7) |
                    ((FlashSignal ? 1 : 0) << 6) |
                    (0 << 0)),
                DataItemFormat,
                (byte) (Value),
                (byte) (Value >> 8),
                (byte) (Value >> 16),
                (byte) (Value >> 24),
            };
        }

        public override void Populate(byte[] data)
        {
            var  structSize = data[0];

            // Rejects any record whose first byte is not 10 before reading further; an array
            // shorter than ten bytes still fails with an index error when the later bytes are
            // read.
            if (structSize != StructSize)
            {
                throw new ArgumentException($"Invalid structsize, expected {StructSize}, received {structSize}");
            }

            StatusUpdateIdentifier = (ushort) ((data[2] << 8) |
                data[1]);

            ServiceUnavailable = (data[4] & 0x80) > 0;
            FlashSignal = (data[4] & 0x40) > 0;

            DataItemFormat = data[5];

            // Reassembles the 32-bit value; a top byte of 0x80 or more produces a negative int.
            Value = (data[9] << 24) |
                    (data[8] << 16) |
                    (data[7] << 8) |
                    (data[6] << 0);
        }

        public override IKeyValueCollection GetSubKeyValues()
        {
           return new KeyValueCollection
            {
                {nameof(StructSize), $"{StructSize}"},
                {nameof(StatusUpdateIdentifier), $"{StatusUpdateIdentifier}"},
                {nameof(SwitchType), $"{SwitchType}"},
                {nameof(ServiceUnavailable), $"{ServiceUnavailable}"},
                {nameof(FlashSignal), $"{FlashSignal}"},
                {nameof(DataItemFormat), $"{DataItemFormat}"},
                {nameof(Value), $"{Value}"},
            };
        }
    }
}
