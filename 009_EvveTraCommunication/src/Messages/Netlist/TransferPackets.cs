using System.Collections.Generic;
using System.Linq;

namespace EvveTra.Communication.Messages.Netlist
{
    /// <summary>
    /// A numbered netlist packet (EvveTra PGN 200000): after the group function the packet
    /// number and the record count (2 bytes each), then the records.
    /// </summary>
    public abstract class TransferPacket<T> : EvveTraGroupFunction
    {
        public const uint NetlistEvveTraPgn = 200000;

        protected TransferPacket(byte groupFunction, ushort number)
            : base(NetlistEvveTraPgn, groupFunction)
        {
            Number = number;
        }

        public ushort Number { get; }

        public List<T> Records { get; } = new List<T>();

        /// <summary>
        /// The bytes before the first record.
        /// </summary>
        public int HeaderSize => base.ByteSize + 4;
    }

    public class ComponentSignalsTransferPacket : TransferPacket<ComponentRecord>
    {
        /// <summary>
        /// Group function 0x02 identifies component packets.
        /// </summary>
        public ComponentSignalsTransferPacket(ushort number) : base(0x02, number)
        {
        }

        public override int ByteSize => HeaderSize + Records.Sum(r => r.ByteSize);
    }

    public class ComponentPropertiesTransferPacket : TransferPacket<ComponentPropertiesRecord>
    {
        /// <summary>
        /// Group function 0x03 identifies component-property packets.
        /// </summary>
        public ComponentPropertiesTransferPacket(ushort number) : base(0x03, number)
        {
        }

        public override int ByteSize => HeaderSize + Records.Sum(r => r.ByteSize);
    }
}
