/*
 * Builds the netlist data for a project: one component record per component node listing its
 * connected or hidden signals, one property record per component that has properties to send, and
 * a checksum. Execute runs three steps in order. Memory offsets are updated first because the
 * signal records copy each signal's MemoryOffset. Then the records are built, and the checksum
 * comes last from CreateNetListMessagesAndCheckSumCommand on the same project. Components are
 * numbered by their place in a fixed ordering, and property records refer to components by that
 * number.
 */
using EvveTra.Can.Nmea2000.Pgns.EvveTra;
using EvveTra.Communication.Messages.Netlist;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Model;
using System.Collections.Generic;
using System.Linq;
using ComponentPropertiesRecord = EvveTra.Can.Nmea2000.Pgns.EvveTra.ComponentPropertiesRecord;
using ComponentRecord = EvveTra.Can.Nmea2000.Pgns.EvveTra.ComponentRecord;

namespace EvveTra.Studio.Commands
{
    /// <summary>
    /// Project must be set before Execute; Result is a new NetListData wrapping the lists built
    /// here.
    /// </summary>
    public class CreateNetListDataCommand : Command<NetListData>
    {
        /// <summary>
        /// Filled by CreateRecords and CalculateCheckSum during Execute and handed out as they are
        /// by GetResult.
        /// </summary>
        private IList<ComponentRecord> _components;
        private IList<ComponentPropertiesRecord> _properties;
        private uint _checksum;

        public Project Project { get; set; }

        public override void Execute()
        {
            UpdateMemoryOffsets();
            CreateRecords();
            CalculateCheckSum();

            Result = GetResult();
        }

        private NetListData GetResult()
        {
            return new NetListData
            {
                Components = _components,
                Properties = _properties,
                Checksum = _checksum
            };
        }

        private void UpdateMemoryOffsets()
        {
            Project.UpdateMemoryOffsets();
        }

        private void CalculateCheckSum()
        {
            // The checksum is computed by a separate command over the project, not from the
            // records built here, so it reflects the project after UpdateMemoryOffsets.
            var netListInfo = ExecuteCommand(new CreateNetListMessagesAndCheckSumCommand() { Project = Project });

            _checksum = netListInfo.Checksum;
        }

        private void CreateRecords()
        {
            var componentNodes = new List<ComponentNode>();

            // Components are gathered schema by schema in SortIndex order, and within a schema by
            // Y then X. Their 0-based position in this list becomes the NetListId. E.g. with 2
            // components in the first schema and 3 in the second, the second schema's first
            // component by Y then X gets NetListId 2.
            foreach (var schema in Project.Schemas.OrderBy(s => s.SortIndex))
            {
                var components = schema.SchemaItems
                            .OfType<ComponentNode>()
                            .OrderBy(cn => cn.Y)
                            .ThenBy(cn => cn.X);

                componentNodes.AddRange(components);
            }

            var componentsWithNetListId = componentNodes
                .Select((cn, ix) => new { Node = cn, NetListId = ix });

            _components = new List<ComponentRecord>();
            _properties = new List<ComponentPropertiesRecord>();

            foreach (var componentWithNetListId in componentsWithNetListId)
            {
                var component = new ComponentRecord(componentWithNetListId.Node.Info.Id, componentWithNetListId.Node.Info.Revision, false);
                // Union also drops duplicates between the input and output lists. Only signals
                // with at least one connection, or whose info is hidden, are sent, each as its Id
                // and memory offset.
                var connectedSignals =
                    componentWithNetListId.Node.InputSignals.Union(componentWithNetListId.Node.OutputSignals)
                                          .Where(e => e.Connections.Any() || e.Info.IsHidden)
                                          .Select(e => new Can.Nmea2000.Pgns.EvveTra.Signal((uint)e.Id, e.MemoryOffset))
                                          .ToList();

                component.Signals.AddRange(connectedSignals);

                _components.Add(component);

                var properties = new List<Communication.Messages.Netlist.PropertyData>();

                // Channel and unit nodes first get fixed properties built from their channel or
                // unit: ids 0 to 3 for channels, 0 and 1 for units.
                if (componentWithNetListId.Node is ChannelNode)
                {
                    properties.AddRange(AddChannelNodeProperties(componentWithNetListId.Node as ChannelNode));
                }
                else if (componentWithNetListId.Node is UnitNode)
                {
                    AddUnitNodeProperties(componentWithNetListId.Node as UnitNode, properties);
                }

                if (componentWithNetListId.Node.Info.Properties.Count > 0)
                {
                    // The node's own properties follow, but only those whose value differs from
                    // the default or that are marked ForcedDownload. The Count check skips this
                    // for component types that declare no properties.
                    properties.AddRange(componentWithNetListId.Node.Properties.Where(p => !p.Data.Value.Equals(p.PropertyInfo.DefaultValue.Value) || p.PropertyInfo.ForcedDownload).Select(p => new Communication.Messages.Netlist.PropertyData(p)));
                }

                // Property records point back to the component by NetListId. A component with no
                // properties gets no record, so Properties can be shorter than Components and is
                // not index-aligned with it.
                var propertyRecords = new ComponentPropertiesRecord((uint)componentWithNetListId.NetListId);
                foreach (var property in properties)
                {
                    // Each property is reduced to its id and the value bytes from GetValueData.
                    var propertyData = new Can.Nmea2000.Pgns.EvveTra.PropertyData { Id = property.Id, Value = property.GetValueData() };
                    propertyRecords.Properties.Add(propertyData);
                }

                if (propertyRecords.Properties.Any())
                {
                    _properties.Add(propertyRecords);
                }
            }

        }

        /// <summary>
        /// Appends two properties to the given list: the unit's physical channel identifier as a
        /// DWord under id 0, and its name as a StringType(60) value under id 1.
        /// </summary>
        private static void AddUnitNodeProperties(UnitNode unitNode, List<Communication.Messages.Netlist.PropertyData> properties)
        {
            properties.Add(
                new Communication.Messages.Netlist.PropertyData(
                    new Property(
                        new PropertyInfo
                        {
                            Id = 0,
                            Name = "Physical ID"
                        },
                        new Data(new DWordType()) { Value = unitNode.Unit.PhysicalChannelIdentifier })));

            properties.Add(
                new Communication.Messages.Netlist.PropertyData(
                    new Property(
                        new PropertyInfo
                        {
                            Id = 1,
                            Name = "Name"
                        },
                        new Data(new StringType(60)) { Value = unitNode.Unit.Name })));


        }

        /// <summary>
        /// Yields four properties lazily; AddRange in CreateRecords reads them at once. Main
        /// Setting and Sub Setting take the channel's input settings when Direction is Input and
        /// its output settings otherwise, each stored as the setting's Id in a byte.
        /// </summary>
        private static IEnumerable<Communication.Messages.Netlist.PropertyData> AddChannelNodeProperties(ChannelNode channelNode)
        {
            yield return new Communication.Messages.Netlist.PropertyData(
                    new Property(
                        new PropertyInfo
                        {
                            Id = 0,
                            Name = "Physical ID"
                        },
                        new Data(new DWordType()) { Value = channelNode.Channel.PhysicalChannelIdentifier }));

            yield return new Communication.Messages.Netlist.PropertyData(
                    new Property(
                        new PropertyInfo
                        {
                            Id = 1,
                            Name = "Main Setting"
                        },
                        new Data(new ByteType()) { Value = channelNode.Direction == ChannelDirection.Input ? channelNode.Channel.InMainChannelSetting.Id : channelNode.Channel.OutMainChannelSetting.Id }));

            yield return new Communication.Messages.Netlist.PropertyData(
                    new Property(
                        new PropertyInfo
                        {
                            Id = 2,
                            Name = "Sub Setting"
                        },
                        new Data(new ByteType()) { Value = channelNode.Direction == ChannelDirection.Input ? channelNode.Channel.InChannelSetting.Id : channelNode.Channel.OutChannelSetting.Id }));

            yield return new Communication.Messages.Netlist.PropertyData(
                    new Property(
                        new PropertyInfo
                        {
                            Id = 3,
                            Name = "Name"
                        },
                        new Data(new StringType(60)) { Value = channelNode.Channel.Name }));
        }
    }

    /// <summary>
    /// Returned as the command's Result. Each Properties entry names its component by NetListId,
    /// not by its place in Components.
    /// </summary>
    public class NetListData
    {
        public uint Checksum
        {
            get;
            set;
        }

        public IEnumerable<ComponentRecord> Components
        {
            get;
            set;
        }

        public IEnumerable<ComponentPropertiesRecord> Properties
        {
            get;
            set;
        }
    }
}
