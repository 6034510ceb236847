using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Studio.Model;

namespace EvveTra.Communication.Messages.Netlist
{
    /// <summary>
    /// A connected signal of a component: its id and its offset in the master's memory, 4 bytes
    /// each (the layout of the CAN layer's netlist records).
    /// </summary>
    public class Signal
    {
        public Signal(int id, uint memoryOffset)
        {
            Id = id;
            MemoryOffset = memoryOffset;
        }

        public int Id { get; }

        public uint MemoryOffset { get; }

        public int ByteSize => 8;

        public byte[] GetData()
        {
            return BitConverter.GetBytes(Id).Concat(BitConverter.GetBytes(MemoryOffset)).ToArray();
        }
    }

    /// <summary>
    /// A component with its connected signals: id (4 bytes), revision, split flag, signal count
    /// (2 bytes), then the signals.
    /// </summary>
    public class ComponentRecord
    {
        private const int HeaderSize = 8;

        public ComponentRecord(uint id, byte revision, bool split)
        {
            SetValues(id, revision, split);
        }

        public uint Id { get; private set; }

        public byte Revision { get; private set; }

        public bool Split { get; private set; }

        public List<Signal> Signals { get; } = new List<Signal>();

        public int ByteSize => HeaderSize + Signals.Sum(s => s.ByteSize);

        public void SetValues(uint id, byte revision, bool split)
        {
            Id = id;
            Revision = revision;
            Split = split;
        }

        public byte[] GetData()
        {
            return BitConverter.GetBytes(Id)
                .Concat(new[] { Revision, (byte)(Split ? 1 : 0) })
                .Concat(BitConverter.GetBytes((ushort)Signals.Count))
                .Concat(Signals.SelectMany(s => s.GetData()))
                .ToArray();
        }
    }

    /// <summary>
    /// A property value of a component as it goes to the master: the property's id (4 bytes) and
    /// its value bytes; strings are padded with spaces to their type's length.
    /// </summary>
    public class PropertyData
    {
        public PropertyData(Property property)
        {
            Property = property;
        }

        public Property Property { get; }

        public uint Id => Property.PropertyInfo.Id;

        public int ByteSize => 4 + GetValueData().Length;

        public byte[] GetValueData()
        {
            var data = Property.Data;
            switch (data.DataType)
            {
                case StringUTF16LEType utf16Type:
                    return utf16Type.GetBytes(((string)data.Value).PadRight(utf16Type.MaxLength));
                case StringType stringType:
                    return stringType.GetBytes(((string)data.Value).PadRight(stringType.Length));
                default:
                    return data.DataType.GetBytes(data.Value);
            }
        }

        public byte[] GetData()
        {
            return BitConverter.GetBytes(Id).Concat(GetValueData()).ToArray();
        }
    }

    /// <summary>
    /// The properties of the component with the given netlist id: id (4 bytes), property count
    /// (2 bytes), then the properties.
    /// </summary>
    public class ComponentPropertiesRecord
    {
        public ComponentPropertiesRecord(uint netListId)
        {
            NetListId = netListId;
        }

        public uint NetListId { get; }

        public List<PropertyData> Properties { get; } = new List<PropertyData>();

        public int ByteSize => 6 + Properties.Sum(p => p.ByteSize);

        public byte[] GetData()
        {
            return BitConverter.GetBytes(NetListId)
                .Concat(BitConverter.GetBytes((ushort)Properties.Count))
                .Concat(Properties.SelectMany(p => p.GetData()))
                .ToArray();
        }
    }
}
