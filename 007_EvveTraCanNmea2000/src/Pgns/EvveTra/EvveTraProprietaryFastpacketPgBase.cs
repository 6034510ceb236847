using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Infrastructure.Text;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    /// <summary>
    /// Base of the EvveTra proprietary fast-packet groups. After the 2-byte proprietary header
    /// (manufacturer 304, industry group 4) come the checksum (2 bytes), the EvveTra PGN (3 bytes,
    /// little-endian), the EvveTra source and destination ids and one padding byte; the payload of
    /// the subclass starts at byte 10. The checksum is the low two bytes of the STM32 CRC-32 over
    /// the message from byte 4 on, padded with 0xFF to a multiple of 4 bytes; GetData fills it in
    /// and SetData rejects a message whose checksum does not match. Bytes after those a subclass
    /// reads are kept in UnknownData and sent back unchanged.
    /// </summary>
    public abstract class EvveTraProprietaryFastpacketPgBase : ProprietaryPgBase
    {
        private const int HeaderSize = 10;

        protected EvveTraProprietaryFastpacketPgBase()
        {
            ManufacturerCode = ManufacturingCodes.EvveTra;
        }

        /// <summary>
        /// The EvveTra sub-PGN that, with the command byte, identifies the message.
        /// </summary>
        public abstract int EvveTraPgn { get; }

        public ushort Checksum { get; private set; }

        public byte EvveTraSource { get; set; }

        public byte EvveTraDestination { get; set; }

        public byte[] UnknownData { get; private set; } = new byte[0];

        public override bool IsSingleFrame => false;

        public override byte[] GetData()
        {
            var data = ToBytes().Concat(UnknownData).ToArray();
            Checksum = CalculateChecksum(data);
            data[2] = (byte)Checksum;
            data[3] = (byte)(Checksum >> 8);
            return data;
        }

        public override void SetData(byte[] data)
        {
            UnknownData = data.Skip(Populate(data)).ToArray();

            var checksum = CalculateChecksum(data);
            if (checksum != Checksum)
            {
                throw new InvalidDataException($"Checksum 0x{Checksum:X4} of the message does not match its data (0x{checksum:X4})");
            }
        }

        /// <summary>
        /// The checksum of a whole message, header included (bytes 2 and 3 are not part of it).
        /// </summary>
        public static ushort CalculateChecksum(byte[] data)
        {
            var covered = data.Skip(4).ToList();
            while (covered.Count % 4 != 0)
            {
                covered.Add(0xFF);
            }

            var hash = new Crc32(Crc32.STM32x).ComputeHash(covered.ToArray(), 0, covered.Count);
            return (ushort)(hash[0] | hash[1] << 8);
        }

        protected override IEnumerable<byte> ToBytes()
        {
            return base.ToBytes().Concat(new[]
            {
                (byte)Checksum,
                (byte)(Checksum >> 8),
                (byte)EvveTraPgn,
                (byte)(EvveTraPgn >> 8),
                (byte)(EvveTraPgn >> 16),
                EvveTraSource,
                EvveTraDestination,
                (byte)0
            });
        }

        protected override int Populate(byte[] data)
        {
            base.Populate(data);
            Checksum = (ushort)(data[2] | data[3] << 8);
            EvveTraSource = data[7];
            EvveTraDestination = data[8];
            return HeaderSize;
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var result = base.GetKeyValues();
            result.Add(nameof(Checksum), $"0x{Checksum:X4}");
            result.Add(nameof(EvveTraPgn), $"{EvveTraPgn}");
            result.Add(nameof(EvveTraSource), $"{EvveTraSource}");
            result.Add(nameof(EvveTraDestination), $"{EvveTraDestination}");
            if (UnknownData.Length > 0)
            {
                result.Add(nameof(UnknownData), UnknownData.ByteArrayToHexString(","));
            }
            return result;
        }
    }
}
