/*
 * Converts a pasted or copied diagram's view models into a serializable ClipboardSchema by
 * registering AutoMapper maps for every node, connection, signal and annotation type. Most node
 * maps assign a fresh Guid on every mapping, so each copy carries new identities rather than those
 * of the source diagram. Because those identities only exist after mapping, the schema map ignores
 * its node and connection collections and fills them in an AfterMap step. That step maps all
 * connectable nodes first, records each view model's new id in a dictionary, and then uses that
 * dictionary to point each connection at its new start and end ids.
 */
using EvveTra.Studio.Core.AutoMapper;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EvveTra.Studio.Features.CopyPaste.Models
{
    /// <summary>
    /// AutoMapper profile whose constructor declares all maps; the private helpers below are called
    /// from within those map expressions and from the AfterMap step.
    /// </summary>
    public class ClipboardSchemaMapperProfile : AutoMapper.Profile
    {
        public ClipboardSchemaMapperProfile() 
        {
            // Components, Portals, ConnectionSplitters and Connections are ignored here because
            // MapConnections, run after the member mapping, builds them together with the
            // node-to-id table that connections need.
            CreateMap<ClipboardSchemaPresentationModel, ClipboardSchema>()
                .ForMember(x => x.Components, o =>
                {
                    o.Ignore();
                })
                .ForMember(x => x.Portals, o =>
                {
                    o.Ignore();
                })
                .ForMember(x => x.ConnectionSplitters, o =>
                {
                    o.Ignore();
                })
                .ForMember(x => x.Connections, o =>
                {
                    o.Ignore();
                })
                .AfterMap(MapConnections);

            CreateMap<ComponentNodeViewModel, ComponentNode>()
                .ForMember(x => x.Id, o =>
                {
                    // Guid.NewGuid runs on every mapping, so mapping the same view model twice
                    // gives two different ids; MapComponents captures the id from the one mapping
                    // it keeps.
                    o.MapFrom(x => Guid.NewGuid());
                })
                .ForMember(x => x.ComponentInfoId, o =>
                {
                    o.MapFrom(x => x.Info.Id);
                })
                .ForMember(x => x.Revision, o =>
                {
                    o.MapFrom(x => x.Info.Revision);
                });

            // Flattens the channel's unit, channel group and settings onto the node; the mapping
            // expressions reach through Channel.UnitChannelGroup.Unit, so those references are
            // expected to be set.
            CreateMap<ChannelNodeViewModel, ChannelNode>()
                .ForMember(x => x.Id, o =>
                {
                    o.MapFrom(x => Guid.NewGuid());
                })
                .ForMember(x => x.ComponentInfoId, o =>
                {
                    o.MapFrom(x => x.Info.Id);
                })
                .ForMember(x => x.Revision, o =>
                {
                    o.MapFrom(x => x.Info.Revision);
                })
                .ForMember(x => x.UnitName, o =>
                {
                    o.MapFrom(x => x.Channel.UnitChannelGroup.Unit.Name);
                })
                .ForMember(x => x.UnitTypeId, o =>
                {
                    o.MapFrom(x => x.Channel.UnitChannelGroup.Unit.UnitType.Id);
                })
                .ForMember(x => x.NeededHardwareSupport, o =>
                {
                    // Only hardware entries marked as supported are copied; they become
                    // ChannelNode.HardwareSupport items through the map declared further down.
                    o.MapFrom(x => x.Channel.HardwareSupport
                        .Where(c => c.IsSupported));
                })
                .ForMember(x => x.InMainChannelSetting, o =>
                {
                    o.MapFrom(x => x.Channel.InMainChannelSetting);
                })
                .ForMember(x => x.InChannelSetting, o =>
                {
                    o.MapFrom(x => x.Channel.InChannelSetting);
                })
                .ForMember(x => x.OutMainChannelSetting, o =>
                {
                    o.MapFrom(x => x.Channel.OutMainChannelSetting);
                })
                .ForMember(x => x.OutChannelSetting, o =>
                {
                    o.MapFrom(x => x.Channel.OutChannelSetting);
                })
                .ForMember(x => x.ChannelGroupId, o =>
                {
                    o.MapFrom(x => x.Channel.UnitChannelGroup.ChannelGroupId);
                })
                .ForMember(x => x.ChannelGroupName, o =>
                {
                    o.MapFrom(x => x.Channel.UnitChannelGroup.Name);
                })
                .ForMember(x => x.ChannelGuid, o =>
                {
                    o.MapFrom(x => x.Channel.Guid);
                });

            CreateMap<MainChannelSettingViewModel, ChannelNode.MainChannelSetting>();
            CreateMap<ChannelSettingViewModel, ChannelNode.ChannelSetting>();
            // Renames HardwareTypeId and HardwareTypeName to Id and Name; the same renaming is
            // declared again separately for UnitNode.HardwareSupport.
            CreateMap<HardwareTypeSupportViewModel, ChannelNode.HardwareSupport>()
                .ForMember(x => x.Id, o =>
                {
                    o.MapFrom(x => x.HardwareTypeId);
                })
                .ForMember(x => x.Name, o =>
                {
                    o.MapFrom(x => x.HardwareTypeName);
                });

            CreateMap<UnitNodeViewModel, UnitNode>()
                .ForMember(x => x.Id, o =>
                {
                    o.MapFrom(x => Guid.NewGuid());
                })
                .ForMember(x => x.ComponentInfoId, o =>
                {
                    o.MapFrom(x => x.Info.Id);
                })
                .ForMember(x => x.Revision, o =>
                {
                    o.MapFrom(x => x.Info.Revision);
                })
                .ForMember(x => x.UnitTypeId, o =>
                {
                    o.MapFrom(x => x.Unit.UnitType.Id);
                })
                .ForMember(x => x.NeededHardwareSupport, o =>
                {
                    // As for channels, unsupported hardware entries are filtered out before
                    // mapping.
                    o.MapFrom(x => x.Unit.HardwareSupport
                        .Where(u => u.IsSupported));
                });

            CreateMap<HardwareTypeSupportViewModel, UnitNode.HardwareSupport>()
                .ForMember(x => x.Id, o =>
                {
                    o.MapFrom(x => x.HardwareTypeId);
                })
                .ForMember(x => x.Name, o =>
                {
                    o.MapFrom(x => x.HardwareTypeName);
                });

            CreateMap<PortalNodeViewModel, PortalNode>()
                .ForMember(x => x.Guid, o =>
                {
                    o.MapFrom(x => Guid.NewGuid());
                })
                .ForMember(x => x.Signals, o =>
                {
                    // Portal signals are renumbered from 1 by GetPortalSignals instead of keeping
                    // their model ids.
                    o.MapFrom(src => GetPortalSignals(src));
                });

            CreateMap<ConnectionSplitterNodeViewModel, ConnectionSplitterNode>()
                .ForMember(x => x.Id, o =>
                {
                    o.MapFrom(x => Guid.NewGuid());
                })
                .ForMember(x => x.DataTypeName, o =>
                {
                    // The splitter's data type name is taken from its signals, since the view
                    // model is not mapped to a name directly.
                    o.MapFrom(x => GetDataTypeName(x));
                });

            CreateMap<EvveTra.Studio.Model.SignalInfo, PortalSignalInfo>()
                .ForMember(x => x.DataTypeName, o =>
                {
                    // Stores the runtime type name of DataType, not the object itself, so the
                    // clipboard form only carries a string.
                    o.MapFrom(x => x.DataType.GetType().Name);
                });

            CreateMap<PropertyViewModel, Property>()
                .ForMember(x => x.Name, o =>
                {
                    o.MapFrom(x => x.Info.Name);
                });

            CreateMap<ConnectionViewModel, Connection>()
                .ForMember(x => x.StartNodeId, o =>
                {
                    o.Ignore();
                })
                .ForMember(x => x.EndNodeId, o =>
                {
                    o.Ignore();
                })
                .ForMember(x => x.Stroke, o =>
                {
                    // Stroke is turned into text with ToString so the connection's brush or colour
                    // can be stored as a plain string.
                    o.MapFrom(x => x.Stroke.ToString());
                })
                .ForMember(x => x.Signals, o =>
                {
                    // StartNodeId and EndNodeId are filled by MapConnections from the new node
                    // ids; Signals is left unmapped here.
                    o.Ignore();
                });

            CreateMap<SignalViewModel, Signal>()
                .ForMember(x => x.Id, o =>
                {
                    // A signal's id depends on whether it belongs to a portal; see GetSignalId.
                    o.MapFrom(src => GetSignalId(src));
                })
                .ForMember(x => x.Info, o =>
                {
                    // Info takes the underlying model (Info.Model), which is then converted by the
                    // SignalInfo map below.
                    o.MapFrom(x => x.Info.Model);
                });

            CreateMap<EvveTra.Studio.Model.SignalInfo, SignalInfo>()
                .ForMember(x => x.DataTypeName, o =>
                {
                    o.MapFrom(x => x.DataType.GetType().Name);
                });

            CreateMap<BreakpointViewModel, ConnectionBreakpoint>();

            // Rectangles and text boxes get fresh Guids like the other nodes, and their size or
            // text formatting is lifted out of Info.
            CreateMap<RectangleNodeViewModel, RectangleNode>()
                .ForMember(r => r.Guid, src =>
                {
                    src.MapFrom(x => Guid.NewGuid());
                })
                .ForMember(r => r.Height, src =>
                {
                    src.MapFrom(rect => rect.Info.Height);
                })
                .ForMember(r => r.Width, src =>
                {
                    src.MapFrom(rect => rect.Info.Width);
                });

            CreateMap<TextBoxNodeViewModel, TextBoxNode>()
                .ForMember(t => t.Guid, src =>
                {
                    src.MapFrom(x => Guid.NewGuid());
                })
                .ForMember(t => t.IsBold, src =>
                {
                    src.MapFrom(text => text.Info.IsBold);
                })
                .ForMember(t => t.IsItalic, src =>
                {
                    src.MapFrom(text => text.Info.IsItalic);
                })
                .ForMember(t => t.FontSize, src =>
                {
                    src.MapFrom(text => text.Info.FontSize);
                })
                .ForMember(t => t.Text, src =>
                {
                    src.MapFrom(text => text.Info.Text);
                });
        }

        /// <summary>
        /// Reads the data type from the first signal in the union of output and input signals;
        /// Union drops duplicates, and output signals come first when both exist.
        /// </summary>
        private string GetDataTypeName(ConnectionSplitterNodeViewModel x)
        {
            var dataTypeName = x.OutputSignals
                .Union(x.InputSignals)
                .FirstOrDefault()?.Info.DataType.GetType().Name;

            // With no signals FirstOrDefault returns null, the ?. chain yields null, and the
            // method returns an empty string.
            if (!string.IsNullOrEmpty(dataTypeName))
            {
                return dataTypeName;
            }

            return "";
        }

        /// <summary>
        /// For a portal signal the id is its position in the portal's ordered signals, zero-based;
        /// for any other node it is the model's own id.
        /// </summary>
        private static int GetSignalId(SignalViewModel signal)
        {
            if (signal.ConnectableSchemaNode is PortalNodeViewModel)
            {
                var portal = signal.ConnectableSchemaNode as PortalNodeViewModel;
                var orderedSignals = portal.GetOrderedSignals();
                var orderedSignalsList = orderedSignals.ToList();

                // IndexOf gives, for example, 1 for the second of three ordered signals, or -1 if
                // the signal is not in the list.
                var index = orderedSignalsList.IndexOf(signal);

                return index;
            }

            return signal.Model.Id;
        }

        /// <summary>
        /// Maps each portal signal and numbers it by its position in portal.Signals, starting at 1;
        /// a portal with three signals yields ids 1, 2 and 3.
        /// </summary>
        private IEnumerable<Signal> GetPortalSignals(PortalNodeViewModel portal)
        {
            // Captured by the lambda and incremented per element; ToArray runs the Select at once,
            // so the numbering happens during this call and is not repeated on later enumeration.
            var currentSignalId = 1;
            return portal.Signals
                .Select(x =>
                {
                    var signal = AutoMapperHelper.MapTo<Signal>(x);
                    // Overwrites whatever id the general SignalViewModel map produced via
                    // GetSignalId.
                    signal.Id = currentSignalId++;
                    return signal;
                })
                .ToArray();
        }

        /// <summary>
        /// AfterMap step: the dictionary is shared by both phases and links each source view model
        /// to the id of its newly created node.
        /// </summary>
        private void MapConnections(ClipboardSchemaPresentationModel pm, ClipboardSchema schema)
        {
            var idsByNode = new Dictionary<ConnectableSchemaNodeViewModel, Guid>();
            MapConnectableNodes(pm, schema, idsByNode);
            // Must run after MapConnectableNodes, since it looks up every connection's end nodes
            // in the filled dictionary.
            MapConnections(pm, schema, idsByNode);
        }

        /// <summary>
        /// Each call adds its nodes to idsByNode; a view model that shows up in two of these
        /// collections would make Dictionary.Add throw ArgumentException.
        /// </summary>
        private static void MapConnectableNodes(ClipboardSchemaPresentationModel pm,
            ClipboardSchema schema, Dictionary<ConnectableSchemaNodeViewModel, Guid> idsByNode)
        {
            MapComponents(pm, schema, idsByNode);
            MapUnits(pm, schema, idsByNode);
            MapChannels(pm, schema, idsByNode);
            MapPortals(pm, schema, idsByNode);
            MapConnectionSplitters(pm, schema, idsByNode);
        }

        private static void MapComponents(ClipboardSchemaPresentationModel pm,
            ClipboardSchema schema, Dictionary<ConnectableSchemaNodeViewModel, Guid> idsByNode)
        {
            var components = new List<ComponentNode>();
            foreach (var component in pm.Components)
            {
                var comp = AutoMapperHelper.MapTo<ComponentNode>(component);
                // The id recorded is the one generated in this mapping, which is why the mapped
                // node, not a second mapping, is stored in the schema.
                idsByNode.Add(component, comp.Id);
                components.Add(comp);
            }
            schema.Components = components.ToArray();
        }

        private static void MapUnits(ClipboardSchemaPresentationModel pm,
            ClipboardSchema schema, Dictionary<ConnectableSchemaNodeViewModel, Guid> idsByNode)
        {
            var units = new List<UnitNode>();
            foreach (var unit in pm.Units)
            {
                var u = AutoMapperHelper.MapTo<UnitNode>(unit);
                idsByNode.Add(unit, u.Id);
                units.Add(u);
            }
            schema.Units = units;
        }

        private static void MapChannels(ClipboardSchemaPresentationModel pm,
            ClipboardSchema schema, Dictionary<ConnectableSchemaNodeViewModel, Guid> idsByNode)
        {
            var channels = new List<ChannelNode>();
            foreach (var channel in pm.Channels)
            {
                var ch = AutoMapperHelper.MapTo<ChannelNode>(channel);
                idsByNode.Add(channel, ch.Id);
                channels.Add(ch);
            }
            schema.Channels = channels;
        }

        private static void MapPortals(ClipboardSchemaPresentationModel pm,
            ClipboardSchema schema, Dictionary<ConnectableSchemaNodeViewModel, Guid> idsByNode)
        {
            var portals = new List<PortalNode>();
            foreach (var portal in pm.Portals)
            {
                var p = AutoMapperHelper.MapTo<PortalNode>(portal);
                // Portals use their Guid property as the node id, unlike the other nodes, which
                // use Id.
                idsByNode.Add(portal, p.Guid);
                portals.Add(p);
            }
            schema.Portals = portals.ToArray();
        }

        /// <summary>
        /// Only connections inside the copied selection (Intraconnections) are stored; each gets
        /// the new ids of both its end nodes.
        /// </summary>
        private static void MapConnections(ClipboardSchemaPresentationModel pm,
            ClipboardSchema schema, Dictionary<ConnectableSchemaNodeViewModel, Guid> idsByNode)
        {
            var connections = new List<Connection>();
            foreach (var c in pm.Intraconnections)
            {
                var conn = AutoMapperHelper.MapTo<Connection>(c);

                // If a connection's start or end node was not among the mapped nodes, the
                // dictionary indexer throws KeyNotFoundException.
                var startId = idsByNode[c.StartSignal.ConnectableSchemaNode];
                conn.StartNodeId = startId;

                var endId = idsByNode[c.EndSignal.ConnectableSchemaNode];
                conn.EndNodeId = endId;

                connections.Add(conn);
            }
            schema.Connections = connections.ToArray();
        }

        /// <summary>
        /// Splitters are mapped last but still before connections, so connections that pass through
        /// a splitter can resolve its new id.
        /// </summary>
        private static void MapConnectionSplitters(ClipboardSchemaPresentationModel pm,
            ClipboardSchema schema, Dictionary<ConnectableSchemaNodeViewModel, Guid> idsByNode)
        {
            var connectionSplitters = new List<ConnectionSplitterNode>();
            foreach (var cs in pm.ConnectionSplitters)
            {
                var conn = AutoMapperHelper.MapTo<ConnectionSplitterNode>(cs);
                connectionSplitters.Add(conn);
                idsByNode.Add(cs, conn.Id);
            }
            schema.ConnectionSplitters = connectionSplitters.ToArray();
        }
    }
}
