using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Infrastructure.Text;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    /// <summary>
    /// A connected signal of a component: its id and its offset in the master's memory, 4 bytes
    /// each.
    /// </summary>
    public class Signal : IDataGenerator
    {
        public Signal(uint id, uint memoryOffset)
        {
            Id = id;
            MemoryOffset = memoryOffset;
        }

        public uint Id { get; }

        public uint MemoryOffset { get; }

        public int ByteSize => 8;

        public byte[] GetData()
        {
            return BitConverter.GetBytes(Id).Concat(BitConverter.GetBytes(MemoryOffset)).ToArray();
        }

        public IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection { { $"Signal {Id}", $"{MemoryOffset}" } };
        }
    }

    /// <summary>
    /// A component of the netlist with its connected signals: id (4 bytes), version, multi-part
    /// flag, signal count (2 bytes), then the signals. A component too large for one packet is
    /// sent as several multi-part records; the last one carries version 64.
    /// </summary>
    public class ComponentRecord : IDataGenerator
    {
        private const int HeaderSize = 8;

        public ComponentRecord(uint id, byte version, bool isMultiPartRecord)
        {
            SetValues(id, version, isMultiPartRecord);
        }

        public uint Id { get; private set; }

        public byte Version { get; set; }

        public bool IsMultiPartRecord { get; set; }

        public List<Signal> Signals { get; } = new List<Signal>();

        public int ByteSize => HeaderSize + Signals.Sum(s => s.ByteSize);

        public void SetValues(uint id, byte version, bool isMultiPartRecord)
        {
            Id = id;
            Version = version;
            IsMultiPartRecord = isMultiPartRecord;
        }

        public byte[] GetData()
        {
            return BitConverter.GetBytes(Id)
                .Concat(new[] { Version, (byte)(IsMultiPartRecord ? 1 : 0) })
                .Concat(BitConverter.GetBytes((ushort)Signals.Count))
                .Concat(Signals.SelectMany(s => s.GetData()))
                .ToArray();
        }

        /// <summary>
        /// Reads a record at index and returns the index after it.
        /// </summary>
        public static int Parse(byte[] data, int index, out ComponentRecord record)
        {
            record = new ComponentRecord(BitConverter.ToUInt32(data, index), data[index + 4], data[index + 5] != 0);
            var signalCount = BitConverter.ToUInt16(data, index + 6);
            index += HeaderSize;
            for (var i = 0; i < signalCount; i++, index += 8)
            {
                record.Signals.Add(new Signal(BitConverter.ToUInt32(data, index), BitConverter.ToUInt32(data, index + 4)));
            }
            return index;
        }

        public IKeyValueCollection GetKeyValues()
        {
            var result = new KeyValueCollection
            {
                { "Component", $"{Id}" },
                { nameof(Version), $"{Version}" },
                { nameof(IsMultiPartRecord), $"{IsMultiPartRecord}" }
            };
            foreach (var signal in Signals)
            {
                result.Add(signal.GetKeyValues());
            }
            return result;
        }
    }

    /// <summary>
    /// A property value of a component: its id (4 bytes) and its value bytes.
    /// </summary>
    public class PropertyData : IDataGenerator
    {
        public uint Id { get; set; }

        public byte[] Value { get; set; } = new byte[0];

        public int ByteSize => 4 + Value.Length;

        public byte[] GetData()
        {
            return BitConverter.GetBytes(Id).Concat(Value).ToArray();
        }

        public IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection { { $"Property {Id}", Value.ByteArrayToHexString(",") } };
        }
    }

    /// <summary>
    /// The properties of the component with the given netlist id: id (4 bytes), property count
    /// (2 bytes), then the properties.
    /// </summary>
    public class ComponentPropertiesRecord : IDataGenerator
    {
        public ComponentPropertiesRecord(uint netListId)
        {
            Id = netListId;
        }

        public uint Id { get; }

        public List<PropertyData> Properties { get; } = new List<PropertyData>();

        public int ByteSize => 6 + Properties.Sum(p => p.ByteSize);

        public byte[] GetData()
        {
            return BitConverter.GetBytes(Id)
                .Concat(BitConverter.GetBytes((ushort)Properties.Count))
                .Concat(Properties.SelectMany(p => p.GetData()))
                .ToArray();
        }

        public IKeyValueCollection GetKeyValues()
        {
            var result = new KeyValueCollection { { "Component properties", $"{Id}" } };
            foreach (var property in Properties)
            {
                result.Add(property.GetKeyValues());
            }
            return result;
        }
    }
}
