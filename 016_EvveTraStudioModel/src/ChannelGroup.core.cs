using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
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
