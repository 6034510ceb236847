/*
 * Defines the common header of these proprietary fast-packet messages: after the bytes from
 * ProprietaryFastPacket come eight bytes holding a two-byte checksum, a three-byte PGN, source and
 * destination ids and one padding byte. GetData writes this layout and Parse reads it back, and
 * each returns or starts from an index so subclasses can append their own fields. GetData does not
 * compute the checksum; CalculateChecksum and SetChecksum work on a finished byte array instead.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using EvveTra.Can.Nmea2000;
using EvveTra.Infrastructure.Text;

namespace EvveTra.Communication.Messages
{
    public class EvveTraMessageBase : ProprietaryFastPacket
    {
        private class STxCRC32
        {
        }

        public const int EvveTraManufacturerCode = 304;
        public const IndustryGroupType EvveTraIndustryGroup = IndustryGroupType.Marine;

        public EvveTraMessageBase(uint evveTraPgn)
            : base(EvveTraManufacturerCode, EvveTraIndustryGroup)
        {
            EvveTraPgn = evveTraPgn;
            AnswerTimeout = 1000;  // Reasonable default
        }

        public byte? SourceId { get; set; }
        public byte? DestinationId { get; set; }

        public uint EvveTraPgn { get; private set; }

        public UInt16 Checksum { get; set; }

        internal const int ConstByteSize = 8;

        public override int ByteSize
        {
            get
            {
                return base.ByteSize + ConstByteSize;
            }
        }
        /// <summary>
        /// Both ids must be set before serialising, or an ArgumentNullException is thrown. Checksum
        /// and the PGN are written low byte first, with the PGN cut to three bytes, so 0x01F2A3
        /// gives A3 F2 01.
        /// </summary>
        public override byte[] GetData()
        {
            if (SourceId == null)
            {
                throw new ArgumentNullException(nameof(SourceId));
            }
            if (DestinationId == null)
            {
                throw new ArgumentNullException(nameof(DestinationId));
            }

            var message = base.GetData().Concat(new byte[]
            {
                (byte)Checksum,
                (byte)(Checksum >> 8),

                (byte)(EvveTraPgn & 0xff),
                (byte)((EvveTraPgn >> 8) & 0xff),
                (byte)((EvveTraPgn >> 16) & 0xff),

                (byte)SourceId,
                (byte)DestinationId,

                0          // Padding
            });

            return message.ToArray();
        }
        internal override int Parse(byte[] data)
        {
            var ix = base.Parse(data);

            // The offsets from ix mirror GetData: checksum at 0 to 1, PGN at 2 to 4, source at 5,
            // destination at 6, and padding at 7, which is skipped. BitConverter reads the
            // checksum in machine byte order, which matches the low-byte-first write on
            // little-endian hosts.
            Checksum = BitConverter.ToUInt16(data, ix);

            EvveTraPgn = ParseEvveTraPgn(data, ix);
            SourceId = data[ix + 5];
            DestinationId = data[ix + 6];

            // Only an object of exactly this type marks where unknown data starts, so subclasses
            // can mark it after their own fields.
            if (this.GetType() == typeof(EvveTraMessageBase))
            {
                UnknownDataStartIndex = ix + ConstByteSize;
            }

            return ix + ConstByteSize;
        }

        /// <summary>
        /// Hashes everything from index 4 onward, padded with 0xFF bytes to a multiple of four. For
        /// example, an 11-byte array leaves 7 bytes; 7 % 4 = 3, so one 0xFF is added to give 8
        /// bytes.
        /// </summary>
        public static byte[] CalculateChecksum(byte[] messageData)
        {
            var offset = 4;
            var tempArray = messageData.Skip(offset);
            if ((messageData.Length - offset) % 4 > 0)
            {
                var padding = Enumerable.Range(0, 4 - ((messageData.Length - offset) % 4)).Select(i => (byte)255);
                tempArray = tempArray.Concat(padding).ToArray();
            }
            var dataArr = tempArray.ToArray();

            var crc32 = new Crc32(Crc32.STM32x);
            return crc32.ComputeHash(dataArr, 0, dataArr.Length);
        }

        public static void SetChecksum(byte[] messageData)
        {
            var computeHash = CalculateChecksum(messageData);
            // Only the first two hash bytes are stored, at indices 2 and 3. Those indices lie
            // before the offset of 4 that CalculateChecksum skips, so writing them does not change
            // the hash input.
            const int Offset = 2;
            messageData[Offset + 0] = computeHash[0];
            messageData[Offset + 1] = computeHash[1];
        }
        internal static uint ParseEvveTraPgn(byte[] data, int startIx)
        {
            return (uint)(data[startIx + 2] + (data[startIx + 3] << 8) + ((uint)data[startIx + 4] << 16));
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(base.ToString() + "\n");

            sb.AppendFormat("EvveTra message base data:\n");
            sb.AppendFormat("  Checksum: 0x{0:x}\n", Checksum);
            sb.AppendFormat("  EvveTra PGN: {0} ({1}d)\n", new[]
            {
                (byte)(EvveTraPgn & 0xff),
                (byte)((EvveTraPgn >> 8) & 0xff),
                (byte)((EvveTraPgn >> 16) & 0xff)
            }.ToHexString(), EvveTraPgn);
            sb.AppendFormat("  Source Id: {0}\n", SourceId == null ? "n/a" : SourceId.Value.ToString());
            sb.AppendFormat("  Destination Id: {0}\n", DestinationId == null ? "n/a" : DestinationId.Value.ToString());

            if (UnknownData != null)
            {
                sb.AppendFormat("  Unknown Data: {0}\n", UnknownData.ToHexString());
            }

            return sb.ToString();
        }
    }
}
