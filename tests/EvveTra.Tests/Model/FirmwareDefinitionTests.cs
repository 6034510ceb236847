using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EvveTra.Studio.Model;
using Semver;
using Xunit;

namespace EvveTra.Tests.Model
{
    public class FirmwareDefinitionTests
    {
        internal static XElement LoadFixture()
        {
            return XElement.Load(Path.Combine(AppContext.BaseDirectory, "Model", "firmware.xml"));
        }

        // As the Studio's firmware bundle loads firmware.xml and the firmware export saves ToXml().
        [Fact]
        public void LoadsAFirmwareDefinitionAndWritesItBack()
        {
            var firmware = Firmware.FromXml(LoadFixture());

            Assert.Equal("1.2.0", firmware.Version);
            var unitType = Assert.Single(firmware.UnitTypes);
            Assert.Equal("Switch Unit", unitType.Name);
            Assert.Same(firmware.ComponentGroups[0], unitType.UnitComponent.Group);
            Assert.Equal(new uint[] { 1, 2 }, unitType.UnitHardwareTypes.Select(h => h.Id));
            var master = Assert.Single(unitType.UnitComponent.Properties);
            Assert.Equal(Constraint.Set, ((NumericType)master.DefaultValue.DataType).ConstraintType);
            Assert.Equal(3, ((NumericType)master.DefaultValue.DataType).SetValues.Count);

            var group = unitType.GetPhysicalChannelsGroup();
            Assert.Equal(2, group.NumberOfChannels);
            Assert.Equal("hw3 && channelnr > 1", group.InChannel.MainChannelSettings[0].ChannelSettings[1].VisibilityExpression);
            Assert.Equal(SignalType.Input, group.OutChannel.Component.InputSignals[0].Type);
            Assert.Equal("2.4", unitType.BinaryFileInfo.Version);

            var and = Assert.Single(firmware.Components);
            Assert.Equal(ComponentType.NodeComponent, and.Type);
            Assert.IsType<BitType>(and.OutputSignals[0].DataType);
            Assert.Equal(SignalType.Output, and.OutputSignals[0].Type);
            var delay = Assert.Single(and.Properties);
            Assert.IsType<UByteType>(delay.DefaultValue.DataType);
            Assert.Equal(5L, delay.DefaultValue.Value);
            Assert.Equal(60L, ((NumericType)delay.DefaultValue.DataType).MaxValue);

            // Written back and read again, the definition gives the same XML.
            var written = firmware.ToXml();
            var rewritten = Firmware.FromXml(written).ToXml();
            Assert.True(XNode.DeepEquals(written, rewritten), rewritten.ToString());
            Assert.Equal("UByteType", written.Descendants("property").Last().Attribute("dataType").Value);
        }

        // Files written before channel groups hold the channels on the unit type itself.
        [Fact]
        public void ReadsTheOlderLayoutAsThePhysicalChannelsGroup()
        {
            var xml = LoadFixture();
            var unitTypeXml = xml.Element("unitTypes").Element("unitType");
            var groupXml = unitTypeXml.Element("channelGroups").Element("channelGroup");
            unitTypeXml.Element("channelGroups").Remove();
            unitTypeXml.Add(groupXml.Element("inChannel"), groupXml.Element("outChannel"),
                new XElement("channelHardwareTypes", groupXml.Element("hardwareTypes").Elements()));
            unitTypeXml.SetAttributeValue("numberOfChannels", 2);

            var group = Firmware.FromXml(xml).UnitTypes[0].GetPhysicalChannelsGroup();

            Assert.Equal("Physical Channels", group.Name);
            Assert.Equal(2, group.NumberOfChannels);
            Assert.Equal(3u, group.HardwareTypes.Single().Id);
            Assert.Equal("Output channel", group.OutChannel.Component.Name);
        }

        // The component editor sets the firmware version a component needs; saving keeps it.
        [Fact]
        public void ARequiredFirmwareVersionIsSavedAndReadBack()
        {
            var firmware = Firmware.FromXml(LoadFixture());
            firmware.Components[0].RequiredFirmwareVersion = "2.4.0";

            var reloaded = Firmware.FromXml(firmware.ToXml());

            Assert.Equal("2.4.0", reloaded.Components[0].RequiredFirmwareVersion);
        }

        [Fact]
        public void AFirmwareWithoutItsVersionIsRefused()
        {
            var xml = LoadFixture();
            xml.Attribute("version").Remove();

            Assert.Throws<FormatException>(() => Firmware.FromXml(xml));
        }

        [Fact]
        public void AnUnknownDataTypeIsRefused()
        {
            var xml = LoadFixture();
            xml.Descendants("outputSignal").First().SetAttributeValue("dataType", "FloatType");

            Assert.Throws<ArgumentException>(() => Firmware.FromXml(xml));
        }

        // The firmware bundle refuses a file whose format version is newer than it supports: it
        // reads the version the firmware was written with.
        [Fact]
        public void TheFormatVersionIsReadAsWritten()
        {
            var firmware = Firmware.FromXml(LoadFixture());
            firmware.FormatVersion = new SemVersion(2, 0, 0);

            Assert.Equal(new SemVersion(2, 0, 0), Firmware.GetFileFormatVersion(firmware.ToXml()));
        }

        // Property values are read as text: a bit given as a word and a signed dword with a group
        // separator, both of which their types accept.
        [Fact]
        public void TextThatADataTypeAcceptsIsConverted()
        {
            Assert.Equal(1L, new BitType().ConvertValue("True"));
            Assert.Equal(-1000L, new DWordType().ConvertValue("-1,000"));
        }

        // Firmware versions order by number.
        [Fact]
        public void VersionsCompareByNumber()
        {
            var older = new Firmware { Version = "1.9.0" };
            var newer = new Firmware { Version = "1.10.0" };
            Assert.True(older.CompareTo(newer) < 0);
        }
    }
}
