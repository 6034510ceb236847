/*
 * Serializes a Project into an XML document and then into UTF-8 bytes. CreateFileContent drives a
 * save: it switches the thread to the invariant culture and builds the project tree through
 * GetProjectXml. It then records a checksum of that tree, computes netlist data through a command
 * executor, stamps save-time attributes on the root and fills the empty netList placeholder.
 * GetProjectXml assembles units, schemas, portals and copy-paste lookups from helper builders,
 * each turning one part of the model into elements. Connections are written by position: each end
 * names the index of its node in a fixed ordering of the schema's connectable nodes.
 */
namespace EvveTra.Studio.IO;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Commands;
using Core.Commands;
using Core.Queries;
using global::EvveTra.Can.Messaging;
using global::EvveTra.Can.Nmea2000.Pgns.EvveTra;
using global::EvveTra.Switching.Services;
using HelpClasses;
using Model;
using ProjectFileConverters;

/// <summary>
/// Every member is static and ExcludedUnitTypeIds is the only shared data, so nothing is kept
/// between calls.
/// </summary>
public static class ProjectSaver
{
    /// <summary>
    /// Encodes the text from CreateFileContent as UTF-8, with the same changes to the project:
    /// format version, save time and, unless isTemporaryStorage is set, checksum.
    /// </summary>
    public static byte[] CreateFileContentBytes(Project project, bool isTemporaryStorage = false)
    {
        string fileContentsAsString = CreateFileContent(project, isTemporaryStorage);
        return Encoding.UTF8.GetBytes(fileContentsAsString);
    }

    /// <summary>
    /// Units whose type id is listed here are left out of the netlist's units section, but
    /// CreateUnitNodes still writes them in full to the top-level units element.
    /// </summary>
    public static readonly byte[] ExcludedUnitTypeIds =
    {
        200,
        102
    };

    /// <summary>
    /// Builds the complete file text and changes the project while doing so. FileFormatVersion is
    /// set to 2 before the XML is built, so the fileFormatVersion attribute reads 2, and SavedAt is
    /// set to the current UTC time. CheckSum is replaced unless isTemporaryStorage is true, in
    /// which case the earlier value stays. A null project throws ArgumentNullException after the
    /// culture switch, which the finally block still undoes.
    /// </summary>
    public static string CreateFileContent(Project project, bool isTemporaryStorage = false)
    {
        // Kept so the finally block can restore the caller's culture whether the build succeeds or
        // throws.
        var originalCulture = Thread.CurrentThread.CurrentCulture;
        try
        {
            // Force save using Invariant culture to ensure numbers are parsed using decimal separator: '.';
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            project.FileFormatVersion = 2;
            var xDocument = GetProjectXml(project);

            if (!isTemporaryStorage)
            {
                // The checksum covers the XML as it stands here: the root has only the firmware
                // and fileFormatVersion attributes and netList is still empty. The save time,
                // studio version and netlist contents added below therefore do not change it.
                project.CheckSum = ProjectLoader.CalculateChecksum(xDocument.ToString());
            }

            // Netlist data is computed on every save, temporary or not, and its checksum is
            // written both on the root and on the netList element.
            var netListData = GetNetlistData(project);
            var projectElement = xDocument.Element("project");
            // GetProjectXml always creates the root as "project", so this branch runs for any
            // document it returns.
            if (projectElement != null)
            {
                project.SavedAt = DateTime.UtcNow;
                // The "o" round-trip format gives an ISO 8601 timestamp with fractional seconds
                // and the UTC marker.
                var savedAtUtcValue = project.SavedAt.Value.ToString("o", CultureInfo.InvariantCulture);

                var studioVersion = Helpers.GetFileVersion();
                projectElement.Add(new XAttribute("savedAtUtc", savedAtUtcValue));
                // formatVersion comes from ProjectFileUpgrader.CurrentVersion and is a separate
                // attribute from fileFormatVersion, which holds the 2 set above.
                projectElement.Add(new XAttribute("formatVersion",
                    (ProjectFileUpgrader.CurrentVersion).ToString()));
                projectElement.Add(new XAttribute("studioVersion", studioVersion));
                projectElement.Add(new XAttribute("netlistChecksum", netListData.Checksum));
                projectElement.Add(new XAttribute("expandedPortals", project.ExpandedPortals));
            }

            // The placeholder made by GetProjectXml is filled in place, so it stays the last child
            // of the root.
            var emptyNetListElement = projectElement.Element("netList");
            if (emptyNetListElement != null)
            {
                PopulateNetListElement(emptyNetListElement, project, netListData);
            }

            return xDocument.ToString();
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = originalCulture;
        }
    }

    /// <summary>
    /// Builds the document without save-time attributes or netlist content. Values turned to text
    /// with ToString follow the current culture, which CreateFileContent sets to invariant; callers
    /// that use this method directly do not get that switch.
    /// </summary>
    public static XDocument GetProjectXml(Project project)
    {
        // XElement enumerates each helper's sequence while the tree is constructed, so the model
        // is read here and later model changes do not alter the document.
        var xDocument = new XDocument(new XElement("project",
            new XAttribute("firmware", project.CurrentFirmware.Version),
            new XAttribute("fileFormatVersion", project.FileFormatVersion),
            new XElement("schemasize", CreateSchemaSize(project)),
            new XElement("units", CreateUnitNodes(project)),
            new XElement("schemas", CreateSchemaNodes(project)),
            new XElement("portals", CreatePortals(project)),
            new XElement("copyPasteLookups", CreateCopyPasteLookups(project)),
            //NetList row is needed to create it later on function PopulateNetListElement
            new XElement("netList")
        ));

        return xDocument;
    }

    /// <summary>
    /// Runs CreateNetListDataCommand through a new CommandExecutor, given its QueryExecutor before
    /// the call; each save creates its own pair.
    /// </summary>
    private static NetListData GetNetlistData(Project project)
    {
        var commandExecutor = new CommandExecutor
        {
            QueryExecutor = new QueryExecutor()
        };

        var netlistData =
            commandExecutor.ExecuteCommand(new CreateNetListDataCommand { Project = project });
        return netlistData;
    }

    /// <summary>
    /// Writes three parts into the empty netList element: header attributes, one unit entry per
    /// unit whose type id is not in ExcludedUnitTypeIds, and the signal and property transfer
    /// packets. Each packet's bytes are stored as Base64 text in a data attribute, so the bytes
    /// 0x01 0x02 0x03 become "AQID".
    /// </summary>
    private static void PopulateNetListElement(XElement netlistElement, Project project, NetListData netlistData)
    {
        var signalsDataTransferPackets =
            netlistData.Components.GetSignalDataTransferPackages(0, 0, 0);
        var propertyDataTransferPackets =
            netlistData.Properties.GetPropertyDataTransferPackages(0, 0, 0);

        // This formatVersion is a fixed netlist format string, independent of the formatVersion
        // attribute on the root.
        netlistElement.Add(
            new XAttribute("checkSum", netlistData.Checksum),
            new XAttribute("formatVersion", "1.0.0"),
            new XAttribute("firmwareVersion", project.CurrentFirmware.Version)
        );

        netlistElement.Add(new XElement("units",
            project.Units.Where(u => !ExcludedUnitTypeIds.Contains(u.UnitType.Id))
                .Select(unit => CreateNetListUnitNodes(unit, project))));
        netlistElement.Add(new XElement("signalsDataTransferPackets",
            signalsDataTransferPackets.Select(packet =>
                CreateNetListTransferPacketElement(Convert.ToBase64String(packet.GetData())))));
        netlistElement.Add(new XElement("propertiesDataTransferPackets",
            propertyDataTransferPackets.Select(packet =>
                CreateNetListTransferPacketElement(Convert.ToBase64String(packet.GetData())))));
    }

    private static XElement CreateNetListTransferPacketElement(string data)
    {
        return new XElement("netListTransferPacket", new XAttribute("data", data));
    }

    /// <summary>
    /// Describes one unit for the netlist: identity attributes, its properties, the connected
    /// signals of its UnitNode and the channels placed in any schema. userApplicationVersion is
    /// built from the binary's major and minor numbers only.
    /// </summary>
    private static XElement CreateNetListUnitNodes(Unit unit, Project project)
    {
        var unitElement = new XElement("unit",
            new XAttribute("id", unit.Id),
            new XAttribute("serial", unit.Serial),
            new XAttribute("type", unit.UnitType.Id),
            new XAttribute("name", unit.Name),
            new XAttribute("userApplicationVersion",
                new Semver.SemVersion(unit.UnitType.BinaryFileInfo.Major, unit.UnitType.BinaryFileInfo.Minor)),
            new XAttribute("isMaster", unit.IsProjectMaster));

        unitElement.Add(CreateUnitProperties(unit));

        // All schemas are searched. SingleOrDefault gives null when the unit is on no schema, in
        // which case no connectedSignals element is written, and throws if two UnitNodes refer to
        // the same unit.
        var unitNode = project.Schemas.SelectMany(s => s.SchemaItems).OfType<UnitNode>().SingleOrDefault(un => un.Unit == unit);
        if (unitNode != null)
        {
            unitElement.Add(CreateUnitConnectedSignals(unitNode));
        }

        unitElement.Add(CreateUsedUnitChannels(unit, project));

        return unitElement;
    }

    /// <summary>
    /// Adds one child per physical channel of the unit that has a ChannelNode in some schema.
    /// Unplaced channels are skipped, so a unit with four physical channels, two of them placed,
    /// gets two channel children. Every channel scans all schema items, and SingleOrDefault throws
    /// if one channel is placed more than once.
    /// </summary>
    private static XElement CreateUsedUnitChannels(Unit unit, Project project)
    {
        var channelsElement = new XElement("channels");

        foreach (var channel in unit.GetPhysicalsChannelsGroup().Channels)
        {
            var channelNode = project.Schemas.SelectMany(s => s.SchemaItems).OfType<ChannelNode>()
                .SingleOrDefault(cn => cn.Channel == channel);
            if (channelNode != null)
            {
                channelsElement.Add(CreateUsedChannelElements(channelNode));
            }
        }

        return channelsElement;
    }

    /// <summary>
    /// The direction attribute is Output when the channel's OutChannelNode exists and is placed in
    /// a schema, and Input otherwise. The setting, by contrast, is chosen from this node's own
    /// Direction in GetCurrentChannelSetting.
    /// </summary>
    private static XElement CreateUsedChannelElements(ChannelNode channelNode)
    {
        var channelElement = new XElement("channel",
            new XAttribute("number", channelNode.Channel.Number),
            new XAttribute("componentId", channelNode.Info.Id),
            new XAttribute("componentRevision", channelNode.Info.Revision),
            new XAttribute("groupId", channelNode.Channel.UnitChannelGroup.ChannelGroupId),
            new XAttribute("direction",
                channelNode.Channel.OutChannelNode != null && channelNode.Channel.OutChannelNode.IsPlacedInSchema
                    ? ChannelDirection.Output
                    : ChannelDirection.Input)
        );

        // Throws for a Direction other than Input, Output or Both, which aborts the whole save.
        var channelSetting = GetCurrentChannelSetting(channelNode);

        channelElement.Add(new XElement("channelSetting",
            new XAttribute("MainSettingId", channelSetting.MainChannelSetting.Id),
            new XAttribute("Id", channelSetting.Id)));

        channelElement.Add(CreateChannelPropertiesElement(channelNode, channelSetting));
        channelElement.Add(CreateChannelConnectedSignalsElement(channelNode));

        return channelElement;
    }

    /// <summary>
    /// Lists only the node's signals that have at least one connection, using the signal's Type as
    /// direction.
    /// </summary>
    private static XElement CreateChannelConnectedSignalsElement(ChannelNode channelNode)
    {
        var connectedSignalsElement = new XElement("connectedSignals");

        foreach (var signal in channelNode.Signals.Where(s => s.Connections.Any()))
        {
            connectedSignalsElement.Add(new XElement("signal",
                new XAttribute("id", signal.Info.Id),
                new XAttribute("direction", signal.Type)));
        }

        return connectedSignalsElement;
    }

    /// <summary>
    /// Kind, main setting and setting come first, followed by the node's own properties in stored
    /// order. The setting values come from the same ChannelSetting that fills the channelSetting
    /// element.
    /// </summary>
    private static XElement CreateChannelPropertiesElement(ChannelNode channelNode, ChannelSetting channelSetting)
    {
        return new XElement("properties",
            new XElement("property",
                new XAttribute("id", (uint)Info.ComponentInfoId.ChannelKind),
                new XAttribute("value", channelNode.Channel.PhysicalChannelIdentifier)),
            new XElement("property",
                new XAttribute("id", (uint)Info.ComponentInfoId.ChannelMainSetting),
                new XAttribute("value", channelSetting.MainChannelSetting.Id)),
            new XElement("property",
                new XAttribute("id", (uint)Info.ComponentInfoId.ChannelSetting),
                new XAttribute("value", channelSetting.Id)),
            channelNode.Properties.Select(c =>
                new XElement("property",
                    new XAttribute("id", c.PropertyInfo.Id),
                    new XAttribute("value", c.Data.Value))));
    }

    /// <summary>
    /// As for channels, unconnected signals of the unit node are left out.
    /// </summary>
    private static XElement CreateUnitConnectedSignals(UnitNode unitComponentNode)
    {
        var connectedSignalsElement = new XElement("connectedSignals");

        foreach (var signal in unitComponentNode.Signals)
        {
            if (signal.Connections.Any())
            {
                connectedSignalsElement.Add(new XElement("signal",
                    new XAttribute("id", signal.Info.Id),
                    new XAttribute("direction", signal.Type)));
            }
        }

        return connectedSignalsElement;
    }

    /// <summary>
    /// Properties are read from unit.UnitNode, the unit's own reference, not from the UnitNode
    /// found in the schemas.
    /// </summary>
    private static XElement CreateUnitProperties(Unit unit)
    {
        return new XElement("properties",
            unit.UnitNode.Properties.Select(p =>
                new XElement("property",
                    new XAttribute("id", p.PropertyInfo.Id),
                    new XAttribute("value", p.Data.Value))));
    }

    /// <summary>
    /// Input maps to the in-setting, while Output and Both share the out-setting.
    /// </summary>
    private static ChannelSetting GetCurrentChannelSetting(ChannelNode channelNode)
    {
        // ReSharper disable once SwitchStatementHandlesSomeKnownEnumValuesWithDefault
        switch (channelNode.Direction)
        {
            case ChannelDirection.Input:
                return channelNode.Channel.InChannelSetting;

            case ChannelDirection.Output:
            case ChannelDirection.Both:
                return channelNode.Channel.OutChannelSetting;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// One schema element per schema, with child sections in a fixed order; each section holds only
    /// SchemaItems of its own node type.
    /// </summary>
    private static IEnumerable<XElement> CreateSchemaNodes(Project project)
    {
        var schemaElements = project.Schemas.Select(schema =>
        {
            var schemaElement = new XElement("schema",
                new XAttribute("id", schema.Id),
                new XAttribute("sortIndex", schema.SortIndex),
                new XAttribute("name", schema.Name)
            );

            schemaElement.Add(new XElement("components",
                CreateComponentNodes(schema)));

            schemaElement.Add(new XElement("connections", CreateConnectionNodes(schema)));

            schemaElement.Add(new XElement("portalNodes",
                CreatePortalNodes(schema)));

            schemaElement.Add(new XElement("connectionSplitterNodes",
                CreateConnectionSplitterNodes(schema)));

            schemaElement.Add(new XElement("rectangleNodes",
                CreateRectangleNodes(schema)));

            schemaElement.Add(new XElement("textBoxNodes",
                CreateTextBoxNodes(schema)));

            return schemaElement;
        });

        return schemaElements;
    }

    /// <summary>
    /// Returns zero or one size element, so a project without SchemaSize gets an empty schemasize
    /// element; layout is added only when one is set.
    /// </summary>
    private static IList<XElement> CreateSchemaSize(Project project)
    {
        var sizeList = new List<XElement>();

        if (project.SchemaSize != null)
        {
            var sizeElement = new XElement("size",
                new XAttribute("name", project.SchemaSize.Name),
                new XAttribute("shortside", project.SchemaSize.ShortSide),
                new XAttribute("longside", project.SchemaSize.LongSide));

            if (project.SchemaSize.Layout != null)
            {
                sizeElement.Add(new XAttribute("layout", project.SchemaSize.Layout.Layout));
            }

            sizeList.Add(sizeElement);
        }

        return sizeList;
    }

    /// <summary>
    /// Each unit's own ToXml output is extended with a properties element for its UnitNode. Unit
    /// properties live here, so the component entry for a UnitNode carries only unitId, and
    /// ExcludedUnitTypeIds does not apply here.
    /// </summary>
    private static IEnumerable<XElement> CreateUnitNodes(Project project)
    {
        var unitsElements = project.Units.Select(u =>
        {
            var unitNode = u.ToXml();
            unitNode.Add(CreateComponentPropertiesElement(u.UnitNode));
            return unitNode;
        });

        return unitsElements;
    }

    /// <summary>
    /// Writes every ComponentNode with id, revision and position, then adds data by kind. Channel
    /// nodes get channel attributes and properties, unit nodes only a reference to their unit, and
    /// other components their node id and properties.
    /// </summary>
    private static IEnumerable<XElement> CreateComponentNodes(Schema schema)
    {
        var componentNodeElements = schema.SchemaItems.OfType<ComponentNode>().Select(node =>
        {
            var componentNodeElement = new XElement("component",
                new XAttribute("componentId", node.Info.Id),
                new XAttribute("componentRevision", node.Info.Revision),
                new XAttribute("x", node.X),
                new XAttribute("y", node.Y));

            if (node is ChannelNode)
            {
                var channelNode = node as ChannelNode;
                componentNodeElement.Add(
                    new XAttribute("channelId", channelNode.Channel.PhysicalChannelIdentifier),
                    new XAttribute("direction", channelNode.Direction),
                    new XAttribute("channelGroupId", channelNode.Channel.UnitChannelGroup.ChannelGroupId)
                );
                componentNodeElement.Add(CreateComponentPropertiesElement(node));

                // Only channel nodes with component id 1539 also record combi feedback connections
                // and connected output signals.
                if (channelNode.Info.Id == 1539u)
                {
                    componentNodeElement.Add(CreateCombiFeedbackConnections(channelNode));
                    componentNodeElement.Add(CreateConnectedOutputSignals(channelNode));
                }
            }
            else if (node is UnitNode)
            {
                var unitNode = node as UnitNode;
                componentNodeElement.Add(new XAttribute("unitId", unitNode.Unit.Id));
            }
            else
            {
                componentNodeElement.Add(new XAttribute("id", node.Id));
                componentNodeElement.Add(CreateComponentPropertiesElement(node));
            }

            return componentNodeElement;
        });

        return componentNodeElements;
    }

    /// <summary>
    /// Hidden output signals and those without connections are left out; each entry holds the
    /// signal id.
    /// </summary>
    private static XElement CreateConnectedOutputSignals(ChannelNode channelNode)
    {
        return new XElement("connectedOutputSignals",
            channelNode.OutputSignals
                .Where(s => !s.Info.IsHidden && s.Connections.Any())
                .Select(s => new XElement("connectedOutputSignal",
                    new XAttribute("id", s.Id))));
    }

    /// <summary>
    /// Takes connected input signals with ids 0 to 5 and follows each connection to its other end.
    /// A connection is kept only when that end is signal 23 of a ChannelNode with component id
    /// 4097. combiFeedbackNr is the input signal id plus one, so signal 0 gives 1 and signal 5
    /// gives 6. Each entry names the unit and channel owning the far end.
    /// </summary>
    private static XElement CreateCombiFeedbackConnections(ChannelNode channelNode)
    {
        int[] combiFeedbackSignalIds = { 0, 1, 2, 3, 4, 5 };

        var combiFeedbackConnectios = new XElement("combiFeedbackConnections");

        var combiFeedbackSignals = channelNode.InputSignals.Where(s =>
                combiFeedbackSignalIds.Contains(s.Id) && s.Connections.Any())
            .ToList();

        foreach (var combiFeedbackSignal in combiFeedbackSignals)
        {
            foreach (var combiFeedbackSignalConnection in combiFeedbackSignal.Connections)
            {
                // A connection may hold this signal at either end, so the far end is whichever
                // side is not this signal.
                var otherEndSignal = combiFeedbackSignalConnection.EndSignal == combiFeedbackSignal
                    ? combiFeedbackSignalConnection.StartSignal
                    : combiFeedbackSignalConnection.EndSignal;

                // The as-cast gives null for portals, splitters and other non-channel nodes, which
                // the check below skips.
                var otherEndCombiFeedbackChannelNode = otherEndSignal.ConnectableSchemaNode as ChannelNode;

                if (otherEndCombiFeedbackChannelNode != null &&
                    otherEndCombiFeedbackChannelNode.Info.Id == 4097u &&
                    otherEndSignal.Id == 23)
                {
                    var otherUnitChannel = otherEndCombiFeedbackChannelNode.Channel;

                    combiFeedbackConnectios.Add(new XElement("combiFeedbackConnection",
                        new XAttribute("combiFeedbackNr", combiFeedbackSignal.Id + 1),
                        new XAttribute("unitId", otherUnitChannel.UnitChannelGroup.Unit.Id),
                        new XAttribute("unitName", otherUnitChannel.UnitChannelGroup.Unit.Name),
                        new XAttribute("channelNumber", otherUnitChannel.Number),
                        new XAttribute("channelName", otherUnitChannel.Name)
                    ));
                }
            }
        }

        return combiFeedbackConnectios;
    }

    /// <summary>
    /// ToList snapshots the portals before projecting them, and each portal's signals are written
    /// with their own ToXml.
    /// </summary>
    private static IEnumerable<XElement> CreatePortals(Project project)
    {
        var portalElements = project.Portals.ToList().Select(p => new XElement("portal",
            new XAttribute("id", p.Id),
            new XAttribute("guid", p.Guid),
            new XAttribute("name", p.Name),
            new XElement("signals", p.Signals.Select(s => s.ToXml()))));

        return portalElements;
    }

    /// <summary>
    /// Portal node signals are written by position: infoIx is the index of the signal's info in
    /// node.Info.Signals. With Info.Signals [A, B, C], a signal whose Info is C gets infoIx 2.
    /// </summary>
    private static IEnumerable<XElement> CreatePortalNodes(Schema schema)
    {
        var portalNodeEles = schema.SchemaItems.OfType<PortalNode>().ToList().Select((node) =>
        {
            // ToDictionary throws if one signal info appears twice in the list, and the lookup
            // below throws if a node signal's Info is missing from it.
            var signalInfoIxLookup = node.Info.Signals.Select((si, ix) => new
                {
                    Signal = si,
                    SignalInfoIx = ix
                })
                .ToDictionary(si => si.Signal, si => si.SignalInfoIx);

            var portalNodeEle = new XElement("portalNode",
                new XAttribute("portalId", node.Info.Id),
                new XAttribute("x", node.X),
                new XAttribute("y", node.Y),
                new XElement("signals", node.Signals.Select(e => new XElement("signal",
                    new XAttribute("type", e.Type.ToString()),
                    new XAttribute("infoIx", signalInfoIxLookup[e.Info])))));

            return portalNodeEle;
        });
        return portalNodeEles;
    }

    private static IEnumerable<XElement> CreateRectangleNodes(Schema schema)
    {
        var rectangleNodeEles = schema.SchemaItems.OfType<RectangleNode>().ToList().Select((node) =>
        {
            var rectangleNodeEle = new XElement("rectangleNode",
                new XAttribute("rectangleId", node.Info.Id),
                new XAttribute("x", node.X),
                new XAttribute("y", node.Y),
                new XAttribute("width", node.Info.Width),
                new XAttribute("height", node.Info.Height));

            return rectangleNodeEle;
        });
        return rectangleNodeEles;
    }

    private static IEnumerable<XElement> CreateTextBoxNodes(Schema schema)
    {
        var textNodeEles = schema.SchemaItems.OfType<TextBoxNode>().ToList().Select((node) =>
        {
            var textNodeEle = new XElement("textBoxNode",
                new XAttribute("textBoxId", node.Info.Id),
                new XAttribute("x", node.X),
                new XAttribute("y", node.Y),
                new XAttribute("isBold", node.Info.IsBold),
                new XAttribute("isItalic", node.Info.IsItalic),
                new XAttribute("fontSize", node.Info.FontSize),
                new XAttribute("text", node.Info.Text));

            return textNodeEle;
        });
        return textNodeEles;
    }

    /// <summary>
    /// Splitter nodes carry no id, and connections reach them only through their position in
    /// CreateConnectionNodes. dataType is the runtime type name of the node's DataType, so a
    /// NumericType gives "NumericType".
    /// </summary>
    private static IEnumerable<XElement> CreateConnectionSplitterNodes(Schema schema)
    {
        var splitterNodeEles = schema.SchemaItems.OfType<ConnectionSplitterNode>().Select(node =>
        {
            var splitterNodeEle = new XElement("connectionSplitterNode",
                new XAttribute("x", node.X),
                new XAttribute("y", node.Y),
                new XAttribute("dataType", node.DataType.GetType().Name));

            return splitterNodeEle;
        });

        return splitterNodeEles;
    }

    /// <summary>
    /// For a channel node, four channel-derived properties come first: Input picks the in-settings
    /// and any other direction the out-settings. Each stored property follows, and gets
    /// valuePercentage when its data type is a NumericType that forces percentage input.
    /// </summary>
    private static XElement CreateComponentPropertiesElement(ComponentNode node)
    {
        var propertiesElement = new XElement("properties");

        if (node is ChannelNode)
        {
            var channelNode = node as ChannelNode;
            var channel = channelNode.Channel;

            propertiesElement.Add(
                GetPropertyElement((uint)Info.ComponentInfoId.ChannelKind, channel.PhysicalChannelIdentifier)
            );

            propertiesElement.Add(
                GetPropertyElement((uint)Info.ComponentInfoId.ChannelMainSetting,
                    channelNode.Direction == ChannelDirection.Input
                        ? channel.InMainChannelSetting.Id
                        : channel.OutMainChannelSetting.Id
                )
            );

            propertiesElement.Add(
                GetPropertyElement((uint)Info.ComponentInfoId.ChannelSetting,
                    channelNode.Direction == ChannelDirection.Input
                        ? channel.InChannelSetting.Id
                        : channel.OutChannelSetting.Id
                )
            );

            propertiesElement.Add(
                GetPropertyElement((uint)Info.ComponentInfoId.ChannelName, channel.Name)
            );
        }

        foreach (var property in node.Properties)
        {
            var propertyElement = GetPropertyElement(property.PropertyInfo.Id, property.Data.Value);

            if (property.Data.DataType is NumericType && ((NumericType)property.Data.DataType).ForcePercentageInput)
            {
                // Percentage is formatted with ToString under the current culture, which is
                // invariant only when reached through CreateFileContent.
                propertyElement.Add(new XAttribute("valuePercentage", property.Data.Percentage.ToString()));
            }

            propertiesElement.Add(propertyElement);
        }

        return propertiesElement;
    }

    /// <summary>
    /// XAttribute turns the value into text: strings stay as they are, while numbers and booleans
    /// use XML formatting, so true becomes "true".
    /// </summary>
    private static XElement GetPropertyElement(uint id, object value)
    {
        return new XElement("property",
            new XAttribute("id", id),
            new XAttribute("value", value));
    }

    /// <summary>
    /// Each end of a connection is an index into one ordered list of connectable nodes: components
    /// first, then portals, then splitters, each in SchemaItems order. With two components and one
    /// portal, a connection from the portal to the second component gets startNodeIx 2 and
    /// endNodeIx 1.
    /// </summary>
    private static IEnumerable<XElement> CreateConnectionNodes(Schema schema)
    {
        // Union drops duplicate nodes and keeps first-seen order. The query is deferred and
        // enumerated twice below, so both passes see the same order only while SchemaItems is
        // unchanged.
        var connectableSchemaNode = schema.SchemaItems.OfType<ComponentNode>().Cast<ConnectableSchemaNode>().Union(
            schema.SchemaItems.OfType<PortalNode>().Cast<ConnectableSchemaNode>()).Union(
            schema.SchemaItems.OfType<ConnectionSplitterNode>().Cast<ConnectableSchemaNode>()
        );

        // Maps every connected signal, input or output, to the index of its node in that order;
        // unconnected signals are left out, since no connection points at them.
        var connectableSchemaNodesIndexLookup = connectableSchemaNode
            .SelectMany((cn, ix) => cn.OutputSignals.Concat(cn.InputSignals)
                .Where(s => s.Connections.Any()).Select(s => new
                {
                    ComponentIx = ix,
                    Signal = s
                })).ToDictionary(s => s.Signal, s => s.ComponentIx);

        // Connections are gathered through output signals only, and any with a missing start or
        // end signal is dropped.
        var allConnections = connectableSchemaNode.SelectMany(
                cn => cn.OutputSignals,
                (cn, oe) => new { cn, oe })
            .SelectMany(
                t => t.oe.Connections,
                (t, c) => new { t, c })
            .Where(a => a.c.StartSignal is not null && a.c.EndSignal is not null)
            .Select(a => a.c);

        // A connection is written only when both ends belong to connectable nodes of this schema,
        // which excludes ends on other node types or other schemas.
        var connectionElements = allConnections
            .Where(cn => connectableSchemaNodesIndexLookup.ContainsKey(cn.StartSignal) &&
                         connectableSchemaNodesIndexLookup.ContainsKey(cn.EndSignal))
            .Select(c =>
            {
                // A null or empty colour is written as Black.
                var strokeColor = String.IsNullOrEmpty(c.StrokeColor) ? "Black" : c.StrokeColor;

                var conElement = new XElement("connection",
                    new XAttribute("strokeColor", strokeColor),
                    new XAttribute("startNodeIx", connectableSchemaNodesIndexLookup[c.StartSignal]),
                    new XAttribute("endNodeIx", connectableSchemaNodesIndexLookup[c.EndSignal]),
                    new XElement("breakPoints", c.BreakPoints.Select(b =>
                        new XElement("breakPoint",
                            new XAttribute("x", b.X),
                            new XAttribute("y", b.Y)))));

                // For a portal, the signal id is the signal's position in the portal node's
                // Signals list, such as 1 for the second signal; other nodes use the signal's own
                // Id.
                if (c.StartSignal.ConnectableSchemaNode is PortalNode)
                {
                    conElement.Add(new XAttribute("startSignalId",
                        ((PortalNode)c.StartSignal.ConnectableSchemaNode).Signals.ToList()
                        .IndexOf(c.StartSignal)));
                }
                else
                {
                    conElement.Add(new XAttribute("startSignalId",
                        c.StartSignal.Id));
                }

                if (c.EndSignal.ConnectableSchemaNode is PortalNode)
                {
                    conElement.Add(new XAttribute("endSignalId",
                        ((PortalNode)c.EndSignal.ConnectableSchemaNode).Signals.ToList().IndexOf(c.EndSignal)));
                }
                else
                {
                    conElement.Add(new XAttribute("endSignalId",
                        c.EndSignal.Id));
                }

                return conElement;
            });

        return connectionElements;
    }

    /// <summary>
    /// Yields exactly two container elements, portal guid pairs and then signal info guid pairs.
    /// </summary>
    private static IEnumerable<XElement> CreateCopyPasteLookups(Project project)
    {
        yield return new XElement("copiedPortalGuidLookup", CreateCopiedPortalGuidLookup(project));
        yield return new XElement("copiedSignalInfoGuidLookup", CreateCopiedSignalInfoGuidLookup(project));
    }

    /// <summary>
    /// One keyValuePair per lookup entry, with the copied guid as key and the project guid as
    /// value.
    /// </summary>
    private static IEnumerable<XElement> CreateCopiedPortalGuidLookup(Project project)
    {
        return project.CopiedPortalGuidLookup.Select(x => new XElement("keyValuePair",
                new XAttribute("copiedPortalGuid", x.Key),
                new XAttribute("projectPortalGuid", x.Value)
            )
        );
    }

    private static IEnumerable<XElement> CreateCopiedSignalInfoGuidLookup(Project project)
    {
        return project.CopiedSignalInfoGuidLookup.Select(x => new XElement("keyValuePair",
                new XAttribute("copiedSignalInfoGuid", x.Key),
                new XAttribute("projectSignalInfoGuid", x.Value)
            )
        );
    }
}
