/*
 * Base types for messages that serialize to bytes. A plain message is just its group function
 * byte, with a size of 1, and transfer packets add a packet number and a list of typed records.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace EvveTra.Studio.Model
{
    public abstract class Message : IDataGenerator
    {
        public Message(byte groupFunction)
        {
            GroupFunction = groupFunction;
        }

        public byte GroupFunction { get; private set; }

        /// <summary>
        /// Subclasses that carry more data override this together with ByteSize, so that the two
        /// stay consistent.
        /// </summary>
        public virtual byte[] GetData()
        {
            return new byte[] { GroupFunction  };
        }

        public virtual int ByteSize
        {
            get
            {
                return 1;
            }
        }

        public override string ToString()
        {
            // Formats the byte as two lowercase hex digits, e.g. 2 gives "0x02".
            return $"GroupFunction: 0x{GroupFunction:x2}\n";
        }
    }

    public abstract class TransferPacket<T> : Message where T : PacketRecord
    {
        public ushort Number { get; private set; }

        public List<T> Records { get;  private set; }

        public TransferPacket(byte groupFunction, ushort id) : base(groupFunction)
        {
            Number = id;
            Records = new List<T>();
        }
    }

    public abstract class PacketRecord : IDataGenerator
    {
        protected PacketRecord()
        {
        }
    }
}
