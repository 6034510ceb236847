/*
 * Splits component signal records and component property records into numbered transfer packets,
 * filling each one against a 198-byte budget. Every packet from one call carries the same
 * destination address and source and destination bytes, and packet numbers count up from zero.
 * Components larger than the budget are cut into successive partial records spread over several
 * packets. Null or empty input yields no packets.
 */
namespace EvveTra.Switching.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using EvveTra.Can.Nmea2000.Pgns.EvveTra;

    public static class TransferPackagesExtensions
    {
        /// <summary>
        /// Byte budget for the record payload of one packet. Both packers compare running sizes
        /// against it.
        /// </summary>
        private static readonly int _recordsSizePerPacket = 198;

        public static IEnumerable<NetlistSignalsDataTransferPacketPg> GetSignalDataTransferPackages(this IEnumerable<ComponentRecord> componentRecords, byte destinationAddress, byte source, byte destination)
        {
            // Count() enumerates the whole sequence once before it is walked again below.
            if (componentRecords is null || componentRecords.Count() == 0)
            {
                return Enumerable.Empty<NetlistSignalsDataTransferPacketPg>();
            }

            ushort packetCount = 0;
            var packets = new List<NetlistSignalsDataTransferPacketPg>();
            // The first packet is created before the loop so the first record always has a target.
            var currentPacket = GetNewSignalsDataTransferPg(packetCount, destinationAddress, source, destination);
            packets.Add(currentPacket);

            foreach (var component in componentRecords)
            {
                if (IsMultipartComponent(component))
                {
                    // The first part of a split component is flagged as multipart. Later parts are
                    // built with the third constructor argument set to true instead.
                    var transferComponent = new ComponentRecord(component.Id, component.Version, false) { IsMultiPartRecord = true };
                    foreach (var signal in component.Signals)
                    {
                        // Tests whether adding this signal to the pending part would push the
                        // current packet past the budget.
                        if (currentPacket.Records.Sum(r => r.ByteSize) + transferComponent.ByteSize + signal.ByteSize > _recordsSizePerPacket)
                        {
                            // The pending part is added only if it holds signals, so an empty part
                            // is never written before moving on.
                            if (transferComponent.Signals.Any())
                            {
                                currentPacket.AddRecord(transferComponent);
                                transferComponent = new ComponentRecord(component.Id, component.Version, true);
                            }

                            packetCount++;
                            currentPacket = GetNewSignalsDataTransferPg(packetCount, destinationAddress, source, destination);
                            packets.Add(currentPacket);
                        }

                        transferComponent.Signals.Add(signal);
                    }
                    // Only the last part of a split component has its Version overwritten with 64.
                    // Earlier parts keep the component's own Version.
                    transferComponent.Version = (byte)64;
                    currentPacket.AddRecord(transferComponent);
                }
                else
                {
                    // Components that fit within the budget are never split, only moved to a fresh
                    // packet. For example, with 150 bytes already used, a 60-byte component gives
                    // 210 > 198, so it goes into packet n+1.
                    if (!ComponentSignalsFitsInCurrentPacket(component, currentPacket))
                    {
                        packetCount++;
                        currentPacket = GetNewSignalsDataTransferPg(packetCount, destinationAddress, source, destination);
                        packets.Add(currentPacket);
                    }
                    currentPacket.AddRecord(component);
                }
            }

            return packets;
        }

        /// <summary>
        /// Unlike the signals packer, this one writes serialized record bytes straight into Data
        /// and keeps a per-packet RecordCount.
        /// </summary>
        public static IEnumerable<NetlistPropertiesDataTransferPacketPg> GetPropertyDataTransferPackages(this IEnumerable<ComponentPropertiesRecord> propertyRecords, byte destinationAddress, byte Source, byte Destination)
        {
            if (propertyRecords is null || propertyRecords.Count() == 0)
            {
                return Enumerable.Empty<NetlistPropertiesDataTransferPacketPg>();
            }

            ushort recordCount = 0;
            ushort packetCount = 0;
            var packets = new List<NetlistPropertiesDataTransferPacketPg>();
            var currentPacket = GetNewPropertiesDataTransferPg(packetCount, destinationAddress, Source, Destination);
            packets.Add(currentPacket);
            foreach (var record in propertyRecords)
            {
                var component = new ComponentPropertiesRecord(record.Id);

                foreach (var property in record.Properties)
                {
                    // The used size is the byte count already written to Data, not a sum of record
                    // objects.
                    if (currentPacket.Data.Count() + component.ByteSize + property.ByteSize > _recordsSizePerPacket)
                    {
                        if (component.Properties.Any())
                        {
                            recordCount++;
                            currentPacket.Data.AddRange(component.GetData());
                            component = new ComponentPropertiesRecord(record.Id);
                        }

                        // The closing packet's RecordCount is set before switching, and the
                        // counter restarts at zero for the new packet.
                        currentPacket.RecordCount = recordCount;
                        packetCount++;
                        currentPacket = GetNewPropertiesDataTransferPg(packetCount, destinationAddress, Source, Destination);
                        packets.Add(currentPacket);
                        recordCount = 0;
                    }

                    component.Properties.Add(property);
                }
                // Any properties left after the inner loop become the record's final part. A
                // record with no properties adds nothing.
                if (component.Properties.Any())
                {
                    recordCount++;
                    currentPacket.RecordCount = recordCount;
                    currentPacket.Data.AddRange(component.GetData());
                }
            }

            return packets;
        }

        private static NetlistSignalsDataTransferPacketPg GetNewSignalsDataTransferPg(ushort packetNumber, byte destinationAddress, byte Source, byte Destination)
        {
            var pg = new NetlistSignalsDataTransferPacketPg
            {
                DestinationAddress = destinationAddress,
                PacketNumber = packetNumber,
                EvveTraSource = Source,
                EvveTraDestination = Destination,
            };
            return pg;
        }

        private static NetlistPropertiesDataTransferPacketPg GetNewPropertiesDataTransferPg(ushort packetNumber, byte destinationAddress, byte source, byte destination)
        {
            var pg = new NetlistPropertiesDataTransferPacketPg
            {
                DestinationAddress = destinationAddress,
                PacketNumber = packetNumber,
                EvveTraSource = source,
                EvveTraDestination = destination,
            };
            return pg;
        }

        private static bool ComponentSignalsFitsInCurrentPacket(ComponentRecord component, NetlistSignalsDataTransferPacketPg signalsTransferPacket)
            => signalsTransferPacket.Records.Sum(r => r.ByteSize) + component.ByteSize <= _recordsSizePerPacket;

        /// <summary>
        /// A component counts as multipart only when it alone exceeds one packet's budget.
        /// </summary>
        private static bool IsMultipartComponent(ComponentRecord component) => component.ByteSize > _recordsSizePerPacket;
    }
}
