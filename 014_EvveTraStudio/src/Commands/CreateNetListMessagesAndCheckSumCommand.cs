/*
 * Packs the project's component nodes into two streams of transfer packets, one of signal records
 * and one of property records, each kept within MaxByteLength, and fingerprints the record bytes.
 * Execute runs its steps in a fixed order. Memory offsets are refreshed first because signal
 * records copy each signal's MemoryOffset. The packets are then built into the list fields, and
 * the checksum reads those lists, so reordering the steps would give stale offsets or null lists.
 * Project must be set before Execute.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Model;
using EvveTra.Communication.Messages.Netlist;
using Signal = EvveTra.Communication.Messages.Netlist.Signal;

namespace EvveTra.Studio.Commands
{
    public class CreateNetListMessagesAndCheckSumCommand : Command<NetListInfo>
    {
        /// <summary>
        /// This is the size limit for every packet in both streams. A packet is closed and a new
        /// one started whenever the next record, signal or property would push it past this limit.
        /// </summary>
        private const int MaxByteLength = 213;

        /// <summary>
        /// Only CreateTransferPackets fills these lists, and each call replaces them with new ones.
        /// CalculateCheckSum reads them, and GetResult hands out these same instances.
        /// </summary>
        private IList<ComponentSignalsTransferPacket> _signalsTransferPackets;
        private IList<ComponentPropertiesTransferPacket> _propertiesTransferPackets;
        /// <summary>
        /// Holds bytes 0 to 3 of the SHA-512 digest, read by BitConverter in the machine's byte
        /// order.
        /// </summary>
        private uint _checksum;
        public Project Project { get; set; }

        public override void Execute()
        {
            UpdateMemoryOffsets();
            CreateTransferPackets();
            CalculateCheckSum();
            Result = GetResult();
        }

        private NetListInfo GetResult()
        {
            return  new NetListInfo
            {
                SignalsTransferPackets = _signalsTransferPackets, 
                PropertiesTransferPackets = _propertiesTransferPackets, 
                Checksum = _checksum
            };
        }

        private void UpdateMemoryOffsets()
        {
            Project.UpdateMemoryOffsets();
        }

        /// <summary>
        /// Hashes the GetData bytes of every signal record, in packet and record order, followed by
        /// those of every property record. Packet fields such as index, source and destination ids
        /// are not hashed. With no components the input is empty.
        /// </summary>
        private void CalculateCheckSum()
        {
            var bytes = _signalsTransferPackets
                .SelectMany(p => p.Records.SelectMany(r => r.GetData()))
                .Concat(_propertiesTransferPackets.SelectMany(p => p.Records.SelectMany(r => r.GetData())))
                .ToArray();
            
            SHA512 hashingMethod;
            try
            {
                // If this implementation throws PlatformNotSupportedException, the default SHA512
                // implementation is used instead, which computes the same digest.
                hashingMethod = new SHA512CryptoServiceProvider();
            }
            catch (PlatformNotSupportedException)
            {
                hashingMethod = SHA512.Create();
            }

            _checksum = BitConverter.ToUInt32(hashingMethod.ComputeHash(bytes), 0);
        }

        /// <summary>
        /// For each component in order, adds its signal records to the open signals packet and its
        /// property records to the open properties packet. The two streams have independent indices
        /// starting at 0, so one component's records can sit in packets with different indices. A
        /// packet joins its list only when it is closed.
        /// </summary>
        private void CreateTransferPackets()
        {
            var componentNodes = new List<ComponentNode>();
            // Components are ordered by schema SortIndex, then by Y and then X within each schema.
            // This order fixes each NetListId, the packet layout and therefore the checksum.
            foreach (var schema in Project.Schemas.OrderBy(s => s.SortIndex))
            {
                var components = schema.SchemaItems
                    .OfType<ComponentNode>()
                    .OrderBy(cn => cn.Y)
                    .ThenBy(cn => cn.X);
                componentNodes.AddRange(components);
            }

            // NetListId is the zero-based position across all schemas; for example, the third
            // component overall gets 2. Property records identify their component by this number.
            var componentIndexedPairs = componentNodes.Select((cn, ix) => new {NetListId = ix, Node = cn});
            
            void AddSignalTransferPacket(ComponentSignalsTransferPacket signalsTransferPacket)
            {
                // Each added packet goes to the master unit's Id, or to 0 if there is no master
                // unit, with source 0.
                signalsTransferPacket.DestinationId = Project.GetMasterUnit()?.Id ?? 0x00;
                signalsTransferPacket.SourceId = 0x00;
                _signalsTransferPackets.Add(signalsTransferPacket);
            }
            
            void AddPropertiesTransferPacket(ComponentPropertiesTransferPacket propertiesTransferPacket)
            {
                propertiesTransferPacket.DestinationId = Project.GetMasterUnit()?.Id ?? 0x00;
                propertiesTransferPacket.SourceId = 0x00;
                _propertiesTransferPackets.Add(propertiesTransferPacket);
            }

            _signalsTransferPackets = new List<ComponentSignalsTransferPacket>();
            _propertiesTransferPackets = new List<ComponentPropertiesTransferPacket>();
            ushort signalsPacketIndex = 0;
            ushort propertiesPacketIndex = 0;
            var signalsTransferPacket = new ComponentSignalsTransferPacket(signalsPacketIndex);
            var propertiesTransferPacket = new ComponentPropertiesTransferPacket(propertiesPacketIndex);

            foreach (var componentIndexedPair in componentIndexedPairs)
            {
                // create ComponentRecord
                var componentRecord = new ComponentRecord(componentIndexedPair.Node.Info.Id, componentIndexedPair.Node.Info.Revision, false);

                // Union drops duplicates between input and output signals. Only connected or
                // hidden signals are kept, so a component without any still gets a record with no
                // signals.
                var signals = componentIndexedPair.Node.InputSignals.Union(componentIndexedPair.Node.OutputSignals)
                    .Where(e => e.Connections.Any() || e.Info.IsHidden) // only connected or hidden signals together with its memory offset
                    .Select(e => new Signal(e.Id, e.MemoryOffset))
                    .ToArray();

                // check ComponentSignalsTransferPacket boundaries
                if (signalsTransferPacket.HeaderSize + componentRecord.ByteSize + signals.Sum(s => s.ByteSize) > MaxByteLength)
                {
                    // fill flags to split current ComponentRecord
                    componentRecord.SetValues(componentIndexedPair.Node.Info.Id, componentIndexedPair.Node.Info.Revision, 
                        true);
                    
                    // This branch runs when header plus record plus all signals exceed the limit.
                    // The test uses HeaderSize rather than the current ByteSize, so splitting
                    // depends on the component alone. Signals are then added one at a time. When
                    // the next signal would overflow the packet, the partial record (if it has
                    // signals) is closed into it, a continuation record with 0x00 instead of the
                    // revision is started, and a new packet begins.
                    foreach (var signal in signals)
                    {
                        // check ComponentRecord boundaries
                        if (signalsTransferPacket.ByteSize + componentRecord.ByteSize + signal.ByteSize > MaxByteLength)
                        {
                            // add current ComponentRecord (if doesn't empty) to  current Senal
                            if (componentRecord.Signals.Any())
                            {
                                signalsTransferPacket.Records.Add(componentRecord);
                                // create new  ComponentRecord for the same Component
                                componentRecord = new ComponentRecord(componentIndexedPair.Node.Info.Id, 0x00, true);
                            }
                            
                            // add current ComponentSignalsTransferPacket 
                            AddSignalTransferPacket(signalsTransferPacket);
                            signalsPacketIndex++;
                            signalsTransferPacket = new ComponentSignalsTransferPacket(signalsPacketIndex);
                        }

                        componentRecord.Signals.Add(signal);
                    }

                    // fill flags to close current ComponentRecord
                    componentRecord.SetValues(componentIndexedPair.Node.Info.Id, 0x40, true);
                    // This last record gets 0x40 in the revision slot. If nothing was flushed, it
                    // is the first record itself and its revision is overwritten. Only a first
                    // record flushed earlier keeps the real revision.
                    signalsTransferPacket.Records.Add(componentRecord);
                }
                else // small Component, no need to split
                {
                    componentRecord.Signals.AddRange(signals);
                    // A small component's record is never divided. If it does not fit after the
                    // packet's current contents, that packet is closed and the record starts the
                    // next one.
                    if (signalsTransferPacket.ByteSize + componentRecord.ByteSize > MaxByteLength)
                    {
                        // add current ComponentSignalsTransferPacket 
                        AddSignalTransferPacket(signalsTransferPacket);
                        signalsPacketIndex++;
                        signalsTransferPacket = new ComponentSignalsTransferPacket(signalsPacketIndex);
                    }

                    signalsTransferPacket.Records.Add(componentRecord);
                }
                
                // properties
                var properties = new List<PropertyData>();
                // Channel nodes get generated properties with ids 0 to 3 and unit nodes with ids 0
                // to 1. Other node types start with an empty list.
                switch (componentIndexedPair.Node)
                {
                    case ChannelNode channelNode:
                        properties.AddRange(AddChannelNodeProperties(channelNode));
                        break;
                    case UnitNode unitNode:
                        AddUnitNodeProperties(unitNode, properties);
                        break;
                }

                // The node's own properties are appended only if their value differs from the
                // default or they are marked ForcedDownload.
                if (componentIndexedPair.Node.Info.Properties.Count > 0)
                {
                    properties.AddRange(componentIndexedPair.Node.Properties
                        .Where(p => !p.Data.Value.Equals(p.PropertyInfo.DefaultValue.Value) || p.PropertyInfo.ForcedDownload)
                        .Select(p => new PropertyData(p)));
                }

                // create ComponentRecord
                var componentPropertiesRecord = new ComponentPropertiesRecord((uint) componentIndexedPair.NetListId);
                
                // Properties are packed like split signals, but without flags. A continuation
                // record reuses the same NetListId, and a component with no properties gets no
                // property record.
                foreach (var property in properties)
                {
                    // check ComponentPropertiesTransferPacket boundaries
                    if (propertiesTransferPacket.ByteSize + componentPropertiesRecord.ByteSize + property.ByteSize > MaxByteLength)
                    {
                        // add current ComponentRecord (if doesn't empty) to  current Senal
                        if (componentPropertiesRecord.Properties.Any())
                        {
                            propertiesTransferPacket.Records.Add(componentPropertiesRecord);
                            // create new  ComponentRecord for the same Component
                            componentPropertiesRecord = new ComponentPropertiesRecord((uint) componentIndexedPair.NetListId);
                        }
                        
                        // add current ComponentPropertiesTransferPacket 
                        AddPropertiesTransferPacket(propertiesTransferPacket);
                        propertiesPacketIndex++;
                        propertiesTransferPacket = new ComponentPropertiesTransferPacket(propertiesPacketIndex);
                    }

                    componentPropertiesRecord.Properties.Add(property);
                }

                if (componentPropertiesRecord.Properties.Any())
                {
                    propertiesTransferPacket.Records.Add(componentPropertiesRecord);
                }
            }
            
            // The open packets are added only if they hold records, so an empty project leaves
            // both lists empty.
            if (signalsTransferPacket.Records.Any())
            {
                // add last ComponentSignalsTransferPacket 
                AddSignalTransferPacket(signalsTransferPacket);
            }

            if (propertiesTransferPacket.Records.Any())
            {
                // add last ComponentPropertiesTransferPacket 
                AddPropertiesTransferPacket(propertiesTransferPacket);
            }
        }

        /// <summary>
        /// Appends id 0 with the unit's physical channel identifier as a DWord and id 1 with its
        /// name as StringType(60).
        /// </summary>
        private static void AddUnitNodeProperties(UnitNode unitNode, List<PropertyData> properties)
        {
            properties.Add(new PropertyData(new Property(new PropertyInfo
            {
                Id = 0,
                Name = "Physical ID"
            },
                new Data(new DWordType()) {Value = unitNode.Unit.PhysicalChannelIdentifier})));

            properties.Add(new PropertyData(new Property(new PropertyInfo
            {
                Id = 1,
                Name = "Name"
            },
                new Data(new StringType(60)) {Value = unitNode.Unit.Name})));
        }

        /// <summary>
        /// The properties are yielded lazily, so they are built only when AddRange enumerates them.
        /// Id 0 is the physical channel identifier, ids 1 and 2 are setting ids, and id 3 is the
        /// name.
        /// </summary>
        private static IEnumerable<PropertyData> AddChannelNodeProperties(ChannelNode channelNode)
        {
            yield return new PropertyData(new Property(new PropertyInfo
            {
                Id = 0,
                Name = "Physical ID"
            },
                new Data(new DWordType()) {Value = channelNode.Channel.PhysicalChannelIdentifier}));

            // Input direction reads the In settings and every other direction reads the Out
            // settings. The sub setting below follows the same rule.
            yield return new PropertyData(new Property(new PropertyInfo
            {
                Id = 1,
                Name = "Main Setting"
            },
                new Data(new ByteType())
                {
                    Value = channelNode.Direction == ChannelDirection.Input
                        ? channelNode.Channel.InMainChannelSetting.Id
                        : channelNode.Channel.OutMainChannelSetting.Id
                }));

            yield return new PropertyData(new Property(new PropertyInfo
            {
                Id = 2,
                Name = "Sub Setting"
            },
                new Data(new ByteType())
                {
                    Value = channelNode.Direction == ChannelDirection.Input
                        ? channelNode.Channel.InChannelSetting.Id
                        : channelNode.Channel.OutChannelSetting.Id
                }));

            yield return new PropertyData(new Property(new PropertyInfo
            {
                Id = 3,
                Name = "Name"
            },
                new Data(new StringType(60)) {Value = channelNode.Channel.Name}));
        }
    }
    
    public class NetListInfo
    {
        public uint Checksum { get; set; }
        public IList<ComponentSignalsTransferPacket> SignalsTransferPackets { get; set; }
        public IList<ComponentPropertiesTransferPacket> PropertiesTransferPackets { get; set; }
    }
}
