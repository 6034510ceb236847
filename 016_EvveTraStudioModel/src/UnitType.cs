/*
 * Describes a unit type (its firmware, unit component, hardware types, binary file info and
 * channel groups) and moves it to and from XML. The constructors chain. The parameterless one
 * makes the lists and the BinaryFileInfo, the firmware one adds flag defaults, and the full one
 * also builds the physical-channels group and the unit component. FromXml reads the channelGroups
 * element and also an older layout whose in and out channel elements sit directly on the unit
 * type. Clone copies the reference-typed members and points each cloned channel group at the
 * clone.
 */
using EvveTra.Infrastructure.Exceptions;
using EvveTra.Infrastructure.Xml;
using EvveTra.Studio.Model.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace EvveTra.Studio.Model
{
    public class UnitType : ICloneable
    {
        #region Properties

        public byte Id { get; set; }

        /// <summary>
        /// When null, ToXml writes no maxCountInProject attribute, and FromXml leaves it null when
        /// the attribute is absent.
        /// </summary>
        public ushort? MaxCountInProject { get; set; }

        public string Name { get; set; }

        public Firmware Firmware { get; set; }

        public ComponentInfo UnitComponent { get; set; }

        public List<HardwareType> UnitHardwareTypes { get; set; }

        public BinaryFileInfo BinaryFileInfo { get; set; }

        public List<ChannelGroup> ChannelGroups { get; set; }

        public bool IsUpgradeable { get; set; }

        public bool WarnIfNotInSchema { get; set; }

        public string NumberOfComponentsExpression { get; set; }

        public string MemoryUsageExpression { get; set; }

        public bool IsNotAllowedInSchema { get; set; }

        /// <summary>
        /// When null, ToXml leaves out the isInGroupId attribute.
        /// </summary>
        public ushort? IsInGroupId { get; set; }

        #endregion Properties

        #region Constructor

        public UnitType()
        {
            // Non-null lists and BinaryFileInfo let ToXml and Clone enumerate them without checks.
            // UnitComponent stays null, though, and ToXml and Clone call into it, so it must be
            // set first.
            UnitHardwareTypes = new List<HardwareType>();
            BinaryFileInfo = new BinaryFileInfo();
            ChannelGroups = new List<ChannelGroup>();
        }

        public UnitType(Firmware firmware) : this()
        {
            Firmware = firmware;
            // FromXml uses this constructor and also falls back to true when the isUpgradeable
            // attribute is missing.
            IsUpgradeable = true;
            WarnIfNotInSchema = false;
            IsNotAllowedInSchema = false;
        }

        public UnitType(string name, string inComponentName, string inComponentShortForm, string outComponentName, string outComponentShortForm, string unitComponentName, string unitComponentShortForm, Firmware firmware) : this(firmware)
        {
            Name = name;
            // The group is created with this unit type as its owner and the PhysicalChannels id,
            // which is what GetPhysicalChannelsGroup searches for.
            ChannelGroups.Add(CreatePhysicalChannelsGroup(inComponentName, inComponentShortForm, outComponentName, outComponentShortForm));

            UnitComponent = new ComponentInfo(null)
            {
                Name = unitComponentName,
                ShortForm = unitComponentShortForm,
                Type = ComponentType.UnitComponent
            };
        }

        #endregion Constructor

        #region Methods

        public ChannelGroup GetPhysicalChannelsGroup()
        {
            // Single throws if no group, or more than one group, has the PhysicalChannels id.
            return ChannelGroups.Single(cg => cg.Id == ChannelGroup.WellKnownId.PhysicalChannels);
        }

        /// <summary>
        /// Both channels start with empty MainChannelSettings collections and
        /// ChannelComponent-typed components, and the group name comes from the resources.
        /// </summary>
        private ChannelGroup CreatePhysicalChannelsGroup(string inComponentName, string inComponentShortForm, string outComponentName, string outComponentShortForm)
        {
            return new ChannelGroup(this)
            {
                Id = ChannelGroup.WellKnownId.PhysicalChannels,
                Name = ChannelGroupResources.DefaultPhysicalChannelsGroupName,
                InChannel = new ChannelInfo()
                {
                    Component = new ComponentInfo(null)
                    {
                        Name = inComponentName,
                        ShortForm = inComponentShortForm,
                        Type = ComponentType.ChannelComponent
                    },
                    MainChannelSettings = new System.Collections.ObjectModel.ObservableCollection<MainChannelSetting>()
                },
                OutChannel = new ChannelInfo()
                {
                    Component = new ComponentInfo(null)
                    {
                        Name = outComponentName,
                        ShortForm = outComponentShortForm,
                        Type = ComponentType.ChannelComponent
                    },
                    MainChannelSettings = new System.Collections.ObjectModel.ObservableCollection<MainChannelSetting>()
                }
            };
        }

        public XElement ToXml()
        {
            // Null expressions are written as empty attributes. Name is not coalesced, and
            // XAttribute throws ArgumentNullException on a null value, so Name must be set before
            // this call.
            var xml = new XElement("unitType",
                new XAttribute("id", Id),
                new XAttribute("name", Name),
                new XAttribute("isUpgradeable", IsUpgradeable),
                new XAttribute("isNotAllowedInSchema", IsNotAllowedInSchema),
                new XAttribute("numberOfComponentsExpression", NumberOfComponentsExpression ?? string.Empty),
                new XAttribute("memoryUsageExpression", MemoryUsageExpression ?? string.Empty),
                new XAttribute("warnIfNotInSchema", WarnIfNotInSchema),
                UnitComponent.ToXml("unitComponent"),
                new XElement("unitHardwareTypes", from ht in UnitHardwareTypes select ht.ToXml()),
                new XElement("channelGroups", from cg in ChannelGroups
                                              select cg.ToXml()));

            // These attributes are added after the child elements, which does not matter to
            // FromXml because it looks attributes up by name.
            if (IsInGroupId != null)
            {
                xml.Add(new XAttribute("isInGroupId", IsInGroupId));
            }

            // The binaryFileInfo element is written only when it has content; when the element is
            // absent, FromXml keeps the default BinaryFileInfo from the constructor.
            if (BinaryFileInfo.HasContent)
            {
                xml.Add(BinaryFileInfo.ToXml());
            }

            if (MaxCountInProject.HasValue)
            {
                xml.Add(new XAttribute("maxCountInProject", MaxCountInProject));
            }
            return xml;
        }

        /// <summary>
        /// Reads what ToXml writes; the unit component's group is looked up in the firmware, so its
        /// component groups must be loaded first.
        /// </summary>
        public static UnitType FromXml(XElement xml, Firmware firmware)
        {
            // The unitComponent element is required and goes through ThrowIfNull. A missing
            // unitHardwareTypes element yields an empty list through the ?. and ?? pair.
            var unitType = new UnitType(firmware)
            {
                Id = xml.GetAttributeValue<byte>("id", false),
                Name = xml.GetAttributeValue<string>("name", false),
                IsUpgradeable = xml.GetAttributeValue<bool?>("isUpgradeable") ?? true,
                IsNotAllowedInSchema = xml.GetAttributeValue<bool>("isNotAllowedInSchema"),
                NumberOfComponentsExpression = xml.GetAttributeValue<string>("numberOfComponentsExpression"),
                MemoryUsageExpression = xml.GetAttributeValue<string>("memoryUsageExpression"),
                WarnIfNotInSchema = xml.GetAttributeValue<bool>("warnIfNotInSchema"),
                IsInGroupId = xml.GetAttributeValue<ushort?>("isInGroupId"),
                MaxCountInProject = xml.GetAttributeValue<ushort?>("maxCountInProject"),
                UnitComponent = ComponentInfo.FromXml(xml.Element("unitComponent").ThrowIfNull(), firmware),
                UnitHardwareTypes = xml.Element("unitHardwareTypes")?.Elements("hardwareType").Select(HardwareType.FromXml).ToList()
                    ?? new List<HardwareType>()
            };

            var binaryFileInfoXml = xml.Element("binaryFileInfo");
            if (binaryFileInfoXml != null)
            {
                unitType.BinaryFileInfo = BinaryFileInfo.FromXml(binaryFileInfoXml);
            }

            // Channel groups are read last because ChannelGroup.FromXml receives the already built
            // unitType as its owner.
            unitType.ChannelGroups = GetChannelGroups(xml, unitType);
            return unitType;
        }

        private static List<ChannelGroup> GetChannelGroups(XElement unitTypeXml, UnitType unitType)
        {
            var channelGroups = new List<ChannelGroup>();

            // In the old layout, inChannel, outChannel, channelHardwareTypes and numberOfChannels
            // sit directly on the unit type. They become a physical-channels group placed first,
            // and any channelGroup elements are appended after it. ToXml writes only the
            // channelGroups form, so a read-then-written type ends up in the new layout.
            if (XmlHasOldPhysicalChannelGroupElements(unitTypeXml))
            {
                channelGroups.Add(ChannelGroup.CreatePhysicalChannelsGroupFromXml(unitTypeXml, unitType));
            }

            var channelGroupsElement = unitTypeXml.Element("channelGroups");
            if (channelGroupsElement != null)
            {
                channelGroups.AddRange(from xml in channelGroupsElement.Elements("channelGroup") select ChannelGroup.FromXml(xml, unitType));
            }

            return channelGroups;
        }

        private static bool XmlHasOldPhysicalChannelGroupElements(XElement unitTypeXml)
        {
            // All four must be present. If only some are, no group is built from them, and those
            // elements are not read.
            return (unitTypeXml.Element("inChannel") != null &&
                    unitTypeXml.Element("outChannel") != null &&
                    unitTypeXml.Element("channelHardwareTypes") != null &&
                    unitTypeXml.Attribute("numberOfChannels") != null);
        }

        public object Clone()
        {
            // MemberwiseClone copies the value members, the strings and the Firmware reference, so
            // the original and the clone share one Firmware.
            var clone = (UnitType)MemberwiseClone();

            // Cloning non-immutable properties (like arrays, lists, reference types
            // etc.) under which the cloned object should have its own copies of
            // these objects.
            clone.UnitComponent = (ComponentInfo)UnitComponent.Clone(null);
            clone.UnitHardwareTypes = UnitHardwareTypes.Select(ht => (HardwareType)ht.Clone()).ToList();
            clone.BinaryFileInfo = (BinaryFileInfo)BinaryFileInfo.Clone();
            clone.ChannelGroups = ChannelGroups.Select(cg =>
            {
                ChannelGroup result = (ChannelGroup)cg.Clone();
                // Without this, each cloned group would still point at the original unit type.
                result.UnitType = clone;
                return result;
            }).ToList();
            return clone;
        }

        #endregion Methods
    }
}
