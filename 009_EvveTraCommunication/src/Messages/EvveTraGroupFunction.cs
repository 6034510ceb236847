/*
 * Extends the base message with one group-function byte placed right after the base fields.
 * ByteSize, GetData and Parse each add exactly that one byte to what the base class produces, so
 * the build and parse layouts stay in step.
 */
using System.Linq;
using System.Text;
using EvveTra.Infrastructure.Text;

namespace EvveTra.Communication.Messages
{
    public class EvveTraGroupFunction : EvveTraMessageBase
    {
        private const int ConstByteSize = 1;

        public EvveTraGroupFunction(uint evveTraPgn, byte groupFunction)
            : base(evveTraPgn)
        {
            GroupFunction = groupFunction;
        }

        public byte GroupFunction { get; private set; }

        public override byte[] GetData()
        {
            var allData = base.GetData().Concat(new[] { GroupFunction });
            return allData.ToArray();
        }

        public override int ByteSize
        {
            get
            {
                return base.ByteSize + ConstByteSize;
            }
        }

        /// <summary>
        /// Parsing continues from the index the base class returns and returns the index just past
        /// the group byte, so a subclass can read its own fields from there. Unknown trailing data
        /// is marked as starting after this byte only when the object is exactly this type.
        /// </summary>
        internal override int Parse(byte[] data)
        {
            var ix = base.Parse(data);
            GroupFunction = ParseGroupFunction(data, ix);

            if (this.GetType() == typeof(EvveTraGroupFunction))
            {
                UnknownDataStartIndex = ix + 1;
            }

            return ix + 1;
        }

        internal static byte ParseGroupFunction(byte[] data, int startIx)
        {
            return data[startIx];
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(base.ToString() + "\n");

            sb.AppendFormat("  Group Function: 0x{0:x2}\n", GroupFunction);

            if (UnknownData != null && this.GetType() == typeof(EvveTraGroupFunction))
            {
                sb.AppendFormat("  Unknown Data: {0}\n", UnknownData.ToHexString());
            }

            return sb.ToString();
        }
    }
}
