using System.Linq;
using System.Xml.Linq;
using EvveTra.Studio.Model;
using Xunit;

namespace EvveTra.Tests.Model
{
    public class ProjectTests
    {
        private static void Connect(Signal from, Signal to)
        {
            var connection = new Connection { StartSignal = from, EndSignal = to };
            from.Connections.Add(connection);
            to.Connections.Add(connection);
        }

        // As the Studio builds a project: a default schema, a unit of the firmware with its
        // channels, a component wired between two channels; the netlist takes its memory offsets
        // from the connections, and the units are saved to XML and read back.
        [Fact]
        public void BuildsAProjectAndSavesAndReloadsItsUnits()
        {
            var firmware = Firmware.FromXml(FirmwareDefinitionTests.LoadFixture());
            var project = new Project { CurrentFirmware = firmware };
            var schema = new Schema { Id = Schema.WellKnownId.Default, Name = "Logic Schema" };
            project.Schemas.Add(schema);

            var unit = new Unit(firmware.UnitTypes[0]) { Name = "Switch 1", Serial = 4711 };
            unit.UnitNode = new UnitNode(unit);
            project.Units.Add(unit);
            var channels = unit.GetPhysicalsChannelsGroup().Channels;
            Assert.Equal(2, channels.Count);
            var inMain = channels[0].UnitChannelGroup.ChannelGroup.InChannel.MainChannelSettings[0];
            channels[0].InMainChannelSetting = inMain;
            channels[0].InChannelSetting = inMain.ChannelSettings[1];
            channels[0].HardwareSupport[0].IsSupported = false;
            var outMain = channels[1].UnitChannelGroup.ChannelGroup.OutChannel.MainChannelSettings[0];
            channels[1].OutMainChannelSetting = outMain;
            channels[1].OutChannelSetting = outMain.ChannelSettings[0];

            var and = new ComponentNode(firmware.Components[0]);
            and.SetId(project);
            schema.SchemaItems.AddRange(new SchemaItem[] { unit.UnitNode, channels[0].InChannelNode, and, channels[1].OutChannelNode });
            Connect(channels[0].InChannelNode.OutputSignals.Single(), and.InputSignals.Single());
            Connect(and.OutputSignals.Single(), channels[1].OutChannelNode.InputSignals.Single());

            project.UpdateMemoryOffsets();
            Assert.Equal(new uint[] { 0, 1 }, new[] { and.InputSignals.Single().MemoryOffset, channels[1].OutChannelNode.InputSignals.Single().MemoryOffset });
            Assert.Equal(ChannelDirection.Input, channels[0].Direction);

            var saved = new XElement("units", project.Units.Select(u => u.ToXml()));
            var reloadedFirmware = Firmware.FromXml(firmware.ToXml());
            var reloaded = saved.Elements("unit").Select(x => Unit.FromXml(x, reloadedFirmware)).Single();

            Assert.Equal("Switch 1", reloaded.Name);
            Assert.Equal(4711u, reloaded.Serial);
            var reloadedChannels = reloaded.GetPhysicalsChannelsGroup().Channels;
            Assert.Equal(channels.Select(c => c.Name), reloadedChannels.Select(c => c.Name));
            Assert.Equal("Switch to battery", reloadedChannels[0].InChannelSetting.Name);
            Assert.False(reloadedChannels[0].HardwareSupport.Single().IsSupported);
            Assert.Equal(ChannelDirection.Output, reloadedChannels[1].Direction);
            Assert.True(XNode.DeepEquals(saved.Elements().Single(), reloaded.ToXml()));
        }

        // Copying a unit clones its channel nodes: the clone owns the copied signals and the
        // original keeps its own.
        [Fact]
        public void AClonedNodeOwnsItsSignals()
        {
            var firmware = Firmware.FromXml(FirmwareDefinitionTests.LoadFixture());
            var node = new ComponentNode(firmware.Components[0]);

            var clone = (ComponentNode)node.Clone();

            Assert.All(node.Signals, s => Assert.Same(node, s.ConnectableSchemaNode));
            Assert.All(clone.Signals, s => Assert.Same(clone, s.ConnectableSchemaNode));
        }

        // As the Studio evaluates them: a channel setting is offered where its visibility
        // expression holds for the channel (hwN: the channel's hardware, channelnr: its number),
        // and the master's unit type limits the components by its expression (hwN: the unit's
        // hardware).
    }
}
