using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.Netlist;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    /// <summary>
    /// The netlist messages (EvveTra PGN 200000): setup, signal packets, property packets and
    /// complete go to the master, which acknowledges each.
    /// </summary>
    public abstract class NetlistPgBase : EvveTraGroupFunctionPgBase
    {
        public override int EvveTraPgn => 200000;
    }

    /// <summary>
    /// The netlist checksum (4 bytes) and the number of signal and property packets (2 bytes
    /// each), as the setup announces them and the complete message confirms them.
    /// </summary>
    public abstract class NetlistTransferInfoPgBase : NetlistPgBase
    {
        public uint CheckSum { get; set; }

        public ushort ComponentTransferPacketCount { get; set; }

        public ushort PropertyTransferPacketCount { get; set; }

        protected override IEnumerable<byte> ToBytes()
        {
            // After the base come the checksum (4 bytes) and the two counts (2 bytes each), 8
            // bytes in all. Populate reads them at the same offsets.
            return base.ToBytes()
                .Concat(BitConverter.GetBytes(CheckSum))
                .Concat(BitConverter.GetBytes(ComponentTransferPacketCount))
                .Concat(BitConverter.GetBytes(PropertyTransferPacketCount));
        }

        protected override int Populate(byte[] data)
        {
            var count = base.Populate(data);
            CheckSum = BitConverter.ToUInt32(data, count);
            ComponentTransferPacketCount = BitConverter.ToUInt16(data, count + 4);
            PropertyTransferPacketCount = BitConverter.ToUInt16(data, count + 6);
            // 8 = 4 + 2 + 2.
            return count + 8;
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var result = base.GetKeyValues();
            result.Add(nameof(CheckSum), $"{CheckSum}");
            result.Add(nameof(ComponentTransferPacketCount), $"{ComponentTransferPacketCount}");
            result.Add(nameof(PropertyTransferPacketCount), $"{PropertyTransferPacketCount}");
            return result;
        }
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class SetupNetlistDataTransferPg : NetlistTransferInfoPgBase
    {
        public SetupNetlistDataTransferPg()
        {
            // Setup (1) and complete (0x11) share this layout and differ only by group function.
            GroupFunction = 1;
        }

        public override string GetName() => "EvveTra Netlist: Setup Data Transfer";
    }

    /// <summary>
    /// A numbered packet of component records: packet number and record count (2 bytes each),
    /// then the records.
    /// </summary>
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class NetlistSignalsDataTransferPacketPg : NetlistPgBase
    {
        public NetlistSignalsDataTransferPacketPg()
        {
            GroupFunction = 2;
        }

        public ushort PacketNumber { get; set; }

        /// <summary>
        /// Get-only and refilled by Populate, which clears it first, so reparsing never keeps old
        /// records.
        /// </summary>
        public List<ComponentRecord> Records { get; } = new List<ComponentRecord>();

        public void AddRecord(ComponentRecord record)
        {
            Records.Add(record);
        }

        protected override IEnumerable<byte> ToBytes()
        {
            return base.ToBytes()
                .Concat(BitConverter.GetBytes(PacketNumber))
                .Concat(BitConverter.GetBytes((ushort)Records.Count))
                .Concat(Records.SelectMany(r => r.GetData()));
        }

        protected override int Populate(byte[] data)
        {
            var count = base.Populate(data);
            PacketNumber = BitConverter.ToUInt16(data, count);
            var recordCount = BitConverter.ToUInt16(data, count + 2);
            count += 4;
            Records.Clear();
            for (var i = 0; i < recordCount; i++)
            {
                // Each record is read from where the previous one ended; Parse returns the next
                // offset.
                count = ComponentRecord.Parse(data, count, out var record);
                Records.Add(record);
            }
            return count;
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var result = base.GetKeyValues();
            result.Add(nameof(PacketNumber), $"{PacketNumber}");
            foreach (var record in Records)
            {
                // Each record's key-values are merged into the result.
                result.Add(record.GetKeyValues());
            }
            return result;
        }

        public override string GetName() => "EvveTra Netlist: Signals Data Transfer Packet";
    }

    /// <summary>
    /// A numbered packet of component property records: packet number and record count (2 bytes
    /// each), then the records' bytes as the sender packed them.
    /// </summary>
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class NetlistPropertiesDataTransferPacketPg : NetlistPgBase
    {
        public NetlistPropertiesDataTransferPacketPg()
        {
            GroupFunction = 3;
        }

        public ushort PacketNumber { get; set; }

        public ushort RecordCount { get; set; }

        /// <summary>
        /// Raw record bytes. RecordCount is not derived from them and must be set to match.
        /// </summary>
        public List<byte> Data { get; } = new List<byte>();

        protected override IEnumerable<byte> ToBytes()
        {
            return base.ToBytes()
                .Concat(BitConverter.GetBytes(PacketNumber))
                .Concat(BitConverter.GetBytes(RecordCount))
                .Concat(Data);
        }

        protected override int Populate(byte[] data)
        {
            var count = base.Populate(data);
            PacketNumber = BitConverter.ToUInt16(data, count);
            RecordCount = BitConverter.ToUInt16(data, count + 2);
            Data.Clear();
            // Everything after the 4-byte header is taken as record data, so the whole buffer
            // counts as consumed.
            Data.AddRange(data.Skip(count + 4));
            return data.Length;
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var result = base.GetKeyValues();
            result.Add(nameof(PacketNumber), $"{PacketNumber}");
            result.Add(nameof(RecordCount), $"{RecordCount}");
            return result;
        }

        public override string GetName() => "EvveTra Netlist: Properties Data Transfer Packet";
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class NetlistReadRequestPg : NetlistPgBase
    {
        public NetlistReadRequestPg()
        {
            GroupFunction = 4;
        }

        public override string GetName() => "EvveTra Netlist: Read Request";
    }

    /// <summary>
    /// The master's answer to each netlist message: the acknowledge type byte.
    /// </summary>
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class NetlistAcknowledgementPg : NetlistPgBase
    {
        public NetlistAcknowledgementPg()
        {
            GroupFunction = 0x10;
        }

        public AcknowledgeType AckType { get; set; }

        protected override IEnumerable<byte> ToBytes()
        {
            return base.ToBytes().Concat(new[] { (byte)AckType });
        }

        protected override int Populate(byte[] data)
        {
            var count = base.Populate(data);
            AckType = (AcknowledgeType)data[count];
            return count + 1;
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var result = base.GetKeyValues();
            result.Add(nameof(AckType), $"{AckType}");
            return result;
        }

        public override string GetName() => "EvveTra Netlist: Acknowledgement";
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class NetlistCompletePg : NetlistTransferInfoPgBase
    {
        public NetlistCompletePg()
        {
            GroupFunction = 0x11;
        }

        public override string GetName() => "EvveTra Netlist: Complete";
    }
}
