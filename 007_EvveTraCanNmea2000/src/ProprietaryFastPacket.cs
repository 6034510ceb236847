using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

// The bus connection's EvveTra messages override Parse, which is internal.
[assembly: InternalsVisibleTo("EvveTra.Communication")]

namespace EvveTra.Can.Nmea2000
{
    public enum IndustryGroupType
    {
        Marine = IndustryGroup.Marine
    }

    /// <summary>
    /// A proprietary fast-packet message as plain bytes: the 2-byte header (11-bit manufacturer
    /// code, 2 reserved bits set, 3-bit industry group), as ProprietaryPgBase writes it. Derived
    /// messages append their fields; Parse keeps the data, and the bytes from
    /// UnknownDataStartIndex on are the ones no class read.
    /// </summary>
    public class ProprietaryFastPacket
    {
        private const int ConstByteSize = 2;
        private byte[] _data;

        public ProprietaryFastPacket(int manufacturerCode, IndustryGroupType industryGroup)
        {
            ManufacturerCode = manufacturerCode;
            IndustryGroup = industryGroup;
        }

        public int ManufacturerCode { get; private set; }

        public IndustryGroupType IndustryGroup { get; private set; }

        /// <summary>
        /// How long an answer is waited for, in milliseconds.
        /// </summary>
        public int AnswerTimeout { get; set; }

        public virtual int ByteSize => ConstByteSize;

        public int? UnknownDataStartIndex { get; protected set; }

        public byte[] UnknownData => _data == null || UnknownDataStartIndex == null ? null : _data.Skip(UnknownDataStartIndex.Value).ToArray();

        public virtual byte[] GetData()
        {
            return new[]
            {
                (byte)ManufacturerCode,
                (byte)(((int)IndustryGroup << 5) | (3 << 3) | ((ManufacturerCode >> 8) & 0x07))
            };
        }

        /// <summary>
        /// Returns the index after the header.
        /// </summary>
        internal virtual int Parse(byte[] data)
        {
            _data = data;
            ManufacturerCode = ((data[1] & 0x07) << 8) | data[0];
            IndustryGroup = (IndustryGroupType)(data[1] >> 5);
            if (GetType() == typeof(ProprietaryFastPacket))
            {
                UnknownDataStartIndex = ConstByteSize;
            }
            return ConstByteSize;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Proprietary fast packet:\n");
            sb.AppendFormat("  Manufacturer code: {0}\n", ManufacturerCode);
            sb.AppendFormat("  Industry group: {0}", IndustryGroup);
            return sb.ToString();
        }
    }
}
