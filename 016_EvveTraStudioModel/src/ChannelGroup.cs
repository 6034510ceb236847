using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using EvveTra.Infrastructure.Exceptions;
using EvveTra.Infrastructure.Xml;
using GalaSoft.MvvmLight;

namespace EvveTra.Studio.Model
{
    /// <summary>
    /// A channel group of a unit type. It holds the in and out channel info and the hardware types
    /// its channels can support.
    /// </summary>
    public class ChannelGroup : ObservableObject, ICloneable
    {
        #region Properties
        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool IsPublished { get; set; }

        public int NumberOfChannels { get; set; }

        public int SortOrderIndex { get; set; }

        public string VisibilityExpression { get; set; }

        public ChannelInfo InChannel { get; set; }

        public ChannelInfo OutChannel { get; set; }

        public ObservableCollection<HardwareType> HardwareTypes { get; set; }

        public UnitType UnitType { get; set; }

        public string Abbreviation { get; set; }
        public bool IsDefaultExpandedInProjectExplorer { get; set; }
        #endregion

        public ChannelGroup(UnitType unitType)
        {
            UnitType = unitType;

            Id = Guid.NewGuid();
            Name = string.Empty;
            VisibilityExpression = string.Empty;

            HardwareTypes = new ObservableCollection<HardwareType>();

            Abbreviation = string.Empty;

            IsDefaultExpandedInProjectExplorer = false;
        }

        /// <summary>
        /// Both members name the same empty Guid, which marks the physical channels group.
        /// </summary>
        public class WellKnownId
        {
            public const string PhysicalChannelsString = "00000000-0000-0000-0000-000000000000";

            public static readonly Guid PhysicalChannels = Guid.Empty;
        }

        public object Clone()
        {
            // UnitType stays shared and Id is copied, so the clone has the same Id as the
            // original.
            ChannelGroup channelGroup = (ChannelGroup) MemberwiseClone();

            if (InChannel != null) channelGroup.InChannel = (ChannelInfo) InChannel.Clone();
            if (OutChannel != null) channelGroup.OutChannel = (ChannelInfo) OutChannel.Clone();
            channelGroup.HardwareTypes =
                    new ObservableCollection<HardwareType>(HardwareTypes.Select(x => (HardwareType) x.Clone()));

            return channelGroup;
        }

        /// <summary>
        /// Reads what ToXml writes.
        /// </summary>
        public static ChannelGroup FromXml(XElement xml, UnitType unitType)
        {
            return new ChannelGroup(unitType)
            {
                Id = xml.GetAttributeValue<Guid>("id", false),
                Name = xml.GetAttributeValue("name", string.Empty),
                IsPublished = xml.GetAttributeValue<bool>("isPublished"),
                NumberOfChannels = xml.GetAttributeValue<int>("numberOfChannels"),
                VisibilityExpression = xml.GetAttributeValue("visibilityExpression", string.Empty),
                Abbreviation = xml.GetAttributeValue("abbreviation", string.Empty),
                SortOrderIndex = xml.GetAttributeValue<int>("sortOrderIndex"),
                IsDefaultExpandedInProjectExplorer = xml.GetAttributeValue<bool>("isDefaultExpandedInProjectExplorer"),
                InChannel = ChannelInfo.FromXml(xml.Element("inChannel").ThrowIfNull()),
                OutChannel = ChannelInfo.FromXml(xml.Element("outChannel").ThrowIfNull()),
                HardwareTypes = new ObservableCollection<HardwareType>(
                    xml.Element("hardwareTypes").ThrowIfNull().Elements("hardwareType").Select(HardwareType.FromXml))
            };
        }

        /// <summary>
        /// The older layout, before channel groups: the unit type itself holds the in and out
        /// channel, the channel hardware types and the number of channels, which make its physical
        /// channels group.
        /// </summary>
        public static ChannelGroup CreatePhysicalChannelsGroupFromXml(XElement unitTypeXml, UnitType unitType)
        {
            return new ChannelGroup(unitType)
            {
                Id = WellKnownId.PhysicalChannels,
                Name = ChannelGroupResources.DefaultPhysicalChannelsGroupName,
                NumberOfChannels = unitTypeXml.GetAttributeValue<int>("numberOfChannels"),
                InChannel = ChannelInfo.FromXml(unitTypeXml.Element("inChannel")),
                OutChannel = ChannelInfo.FromXml(unitTypeXml.Element("outChannel")),
                HardwareTypes = new ObservableCollection<HardwareType>(
                    unitTypeXml.Element("channelHardwareTypes").Elements("hardwareType").Select(HardwareType.FromXml))
            };
        }

        /// <summary>
        /// InChannel and OutChannel must be set here, although Clone accepts null values. UnitType
        /// is not written.
        /// </summary>
        public XElement ToXml()
        {
            return new XElement("channelGroup",
                                new XAttribute("id", Id),
                                new XAttribute("name", Name),
                                new XAttribute("isPublished", IsPublished),
                                new XAttribute("numberOfChannels", NumberOfChannels),
                                new XAttribute("visibilityExpression", VisibilityExpression),
                                new XAttribute("abbreviation", Abbreviation),
                                new XAttribute("sortOrderIndex", SortOrderIndex),
                                new XAttribute("isDefaultExpandedInProjectExplorer", IsDefaultExpandedInProjectExplorer),
                                InChannel.ToXml("inChannel"),
                                OutChannel.ToXml("outChannel"),
                                new XElement("hardwareTypes",
                                             HardwareTypes.Select(ht => ht.ToXml())));
        }
    }
}
