/*
 * Models one unit in a project: its identity, addresses, unit type, per-hardware support flags,
 * channel groups and the UnitNode that carries its properties. Master-role flags are derived from
 * the supported hardware and from the node's MasterModule property. Clone deep-copies the node,
 * hardware list and channel groups and re-points their back references to the copy. ToXml and
 * FromXml round-trip the unit, and FromXml resolves the unit type against a given firmware.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using EvveTra.Infrastructure.Exceptions;
using EvveTra.Infrastructure.Xml;
using EvveTra.Studio.Core;
using EvveTra.Studio.Model.Resources;

namespace EvveTra.Studio.Model
{
    public class Unit : ICloneable
    {
        /// <summary>
        /// Backing field, so the setter can raise NmeaAddressChanged only when the value actually
        /// differs.
        /// </summary>
        private byte _nmeaAddress;

        static Unit()
        {
            GlobalUnitId = 0;
        }

        /// <summary>
        /// Every constructor chains into this one, so each new unit gets the next value of the
        /// static counter as its Id and a fresh Guid, with empty lists. The counter is a byte, so
        /// in the default unchecked context it wraps from 255 to 0.
        /// </summary>
        public Unit()
        {
            UnitChannelGroups = new List<UnitChannelGroup>();
            HardwareSupport = new List<HardwareTypeSupport>();

            var id = ++GlobalUnitId;
            Id = id;

            Guid = Guid.NewGuid();
        }

        public Unit(string name)
            : this()
        {
            Name = name;
        }

        /// <summary>
        /// Leaves HardwareSupport and UnitChannelGroups empty, unlike the UnitType-only
        /// constructor.
        /// </summary>
        public Unit(string name, UnitType unitType)
            : this(name)
        {
            UnitType = unitType;
            // UnitType must be assigned first, because the UnitNode constructor reads
            // unit.UnitType.UnitComponent.
            UnitNode = new UnitNode(this);
            
        }

        public Unit(UnitType unitType) : this(unitType.Name)
        {
            UnitType = unitType;
            // Creates one unsupported-by-default support entry per hardware type of the type, and
            // one channel group per defined group, each filled with its default channels.
            HardwareSupport = unitType.UnitHardwareTypes.Select(ht => new HardwareTypeSupport(ht)).ToList();
            UnitChannelGroups = unitType.ChannelGroups.Select(cg => new UnitChannelGroup(cg, this)).ToList();
            UnitNode = new UnitNode(this);
        }

        /// <summary>
        /// The given address replaces the counter-assigned Id, although the static counter has
        /// still advanced.
        /// </summary>
        public Unit(string name, UnitType unitType, uint serial, byte nmeaAddress, byte evvetraAddress) : this(name, unitType)
        {
            Serial = serial;
            NMEAAddress = nmeaAddress;
            Id = evvetraAddress;
        }

        public static byte GlobalUnitId { get; set; }

        public byte Id { get; set; }

        public bool IsProjectMaster => IsUnitProjectMaster();

        public bool IsProjectStandAloneMaster => IsUnitProjectStandAloneMaster();

        public bool IsSystemMaster
        {
            get
            {
                // Unit types 101 and 105 count as system masters regardless of hardware. Any other
                // type needs a supported ActiveMasterFunctionEngaged entry.
                if (UnitType.Id == 101 || UnitType.Id == 105)
                {
                    return true;
                }

                return HardwareSupport.Any(hw => hw.HardwareType.Id == HardwareType.WellKnownId.ActiveMasterFunctionEngaged && hw.IsSupported);
            }
        }

        public bool IsSystemStandAloneMaster => IsUnitStandAloneMaster();

        public UnitNode UnitNode { get; set; }

        public int? StandardUnitVariantNumber { get; set; }

        public string StandardUnitModelName { get; set; }

        public event Action NmeaAddressChanged;

        /// <summary>
        /// Places Id in the second byte and leaves the low byte zero; for example, Id 5 gives 1280
        /// (0x500).
        /// </summary>
        public uint PhysicalChannelIdentifier => (uint)Id << 8;

        public byte NMEAAddress
        {
            get { return _nmeaAddress; }
            set
            {
                // Assigning the current value neither stores anything nor raises the event.
                if (_nmeaAddress == value)
                {
                    return;
                }

                _nmeaAddress = value;
                OnNmeaAddressChanged();
            }
        }

        public byte? RequestedNMEAAddress { get; set; }

        public uint Serial { get; set; }

        public string Name { get; set; }

        public bool IsExpandedInProjectExplorer { get; set; }

        public UnitType UnitType { get; set; }

        public List<HardwareTypeSupport> HardwareSupport { get; set; }

        public bool HasValidUserProgram { get; set; }

        public Guid Guid { get; set; }

        public StandardUnit StandardUnit { get; set; }

        public List<UnitChannelGroup> UnitChannelGroups { get; set; }

        public string ProductVersion { get; set; }

        /// <summary>
        /// Requires a supported master-module hardware entry plus any entry of the stand-alone
        /// master type on unit types 16, 17 or 19. That second entry's IsSupported flag is not
        /// checked here, unlike in IsUnitStandAloneMaster.
        /// </summary>
        public bool HasStandAloneMasterModuleCapability()
        {
            var isHardwareCapable = HasMasterModuleCapability();
            if (!isHardwareCapable)
            {
                return false;
            }

            var hw = HardwareSupport.Any(HasStandAloneMasterModuleCapability);
            if (!hw)
            {
                return false;
            }

            return true;
        }

        private bool IsUnitProjectMaster()
        {
            var isHardwareCapable = HasMasterModuleCapability();
            if (!isHardwareCapable)
            {
                return false;
            }

            // SingleOrDefault throws if the node holds more than one MasterModule property; with
            // none, the unit is not a project master.
            var master = UnitNode.Properties.SingleOrDefault(p => p.PropertyInfo.Id == PropertyInfo.WellKnownId.MasterModule);
            // The unit is a master if the property equals the well-known MasterModule value or,
            // through IsUnitProjectStandAloneMaster, equals 3.
            return master != null && (Convert.ToInt32(master.Data.Value) == PropertyInfo.WellKnownValue.MasterModuleProperty.MasterModule || IsUnitProjectStandAloneMaster());
        }

        private bool HasMasterModuleCapability()
        {
            var isSupportedSomeMasterHW = HardwareSupport.Any(hw => hw.HardwareType.Id == HardwareType.WellKnownId.MasterModuleCapability && hw.IsSupported);
            if (!isSupportedSomeMasterHW)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares only the type id, the firmware version and the number of hardware entries, not
        /// which hardware is supported.
        /// </summary>
        public bool IsCompatibleWith(Unit unit)
        {
            bool isCompatible = UnitType.Id == unit.UnitType.Id &&
                   UnitType.Firmware.Version == unit.UnitType.Firmware.Version &&
                   HardwareSupport.Count == unit.HardwareSupport.Count;
            return isCompatible;
        }

        public void OnNmeaAddressChanged()
        {
            NmeaAddressChanged?.Invoke();
        }

        /// <summary>
        /// MemberwiseClone copies every field, including the event's delegate, so the clone
        /// notifies the same handlers and shares UnitType and StandardUnit. The Guid, node,
        /// hardware list and channel groups are then replaced with copies whose Unit back
        /// references point at the clone.
        /// </summary>
        public object Clone()
        {
            var clone = (Unit)MemberwiseClone();
            clone.Guid = Guid.NewGuid();
            clone.UnitNode = (UnitNode)UnitNode.Clone();
            clone.UnitNode.Unit = clone;
            clone.HardwareSupport = HardwareSupport.Select(hs => (HardwareTypeSupport)hs.Clone()).ToList();
            clone.UnitChannelGroups = UnitChannelGroups.Select(g =>
            {
                var unitChannelGroup = (UnitChannelGroup)g.Clone();
                unitChannelGroup.Unit = clone;
                return unitChannelGroup;
            }).ToList();

            return clone;
        }

        /// <summary>
        /// A null StandardUnitVariantNumber or StandardUnitModelName is written as an empty
        /// attribute. Channel groups become direct unitChannelGroup children, which is where
        /// FromXml reads them back.
        /// </summary>
        public XElement ToXml()
        {
            return new XElement("unit",
                new XAttribute("id", Id),
                new XAttribute("serial", Serial),
                new XAttribute("name", Name),
                new XAttribute("unitTypeId", UnitType.Id),
                new XElement("hardwareSupport", HardwareSupport.Select(hs => hs.ToXml())),
                UnitChannelGroups.Select(cg => cg.ToXml()),
                new XAttribute("standardUnitVariantNumber", StandardUnitVariantNumber?.ToString() ?? ""),
                new XAttribute("standardUnitModelName", StandardUnitModelName ?? string.Empty)
                );
        }

        public UnitChannelGroup GetPhysicalsChannelsGroup()
        {
            // Single throws unless exactly one group has the PhysicalChannels id.
            return UnitChannelGroups.Single(ucg => ucg.ChannelGroupId == EvveTra.Studio.Model.ChannelGroup.WellKnownId.PhysicalChannels);
        }

        /// <summary>
        /// Returns null when no group has that id or no channel has that number. Duplicates of
        /// either make SingleOrDefault throw.
        /// </summary>
        public Channel GetChannel(Guid channelGroupId, int number)
        {
            var channelGroup = UnitChannelGroups.SingleOrDefault(ucg => ucg.ChannelGroupId == channelGroupId);
            if (channelGroup == null)
            {
                return null;
            }

            var channel = channelGroup.Channels.SingleOrDefault(c => c.Number == number);
            return channel;
        }

        private bool IsUnitProjectStandAloneMaster()
        {
            var isHardwareCapable = HasMasterModuleCapability();
            if (!isHardwareCapable)
            {
                return false;
            }

            var master = UnitNode.Properties.SingleOrDefault(p => p.PropertyInfo.Id == PropertyInfo.WellKnownId.MasterModule);
            return master != null && (Convert.ToInt32(master.Data.Value) == 3);
        }

        /// <summary>
        /// True only for a supported stand-alone master entry on unit types 16, 17 or 19.
        /// </summary>
        private bool IsUnitStandAloneMaster()
        {
            return HardwareSupport.Any(hw => HasStandAloneMasterModuleCapability(hw) && hw.IsSupported);
        }

        private bool HasStandAloneMasterModuleCapability(HardwareTypeSupport hw)
        {
            if (hw.HardwareType.Id == HardwareType.WellKnownId.ActiveStandAloneMasterFunctionEngaged)
            {
                if (UnitType.Id == 16 || UnitType.Id == 17 || UnitType.Id == 19)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds through the UnitType constructor so that default hardware entries and channel
        /// groups exist, then overwrites Id, serial, name and the standard-unit fields from
        /// attributes. A missing unitTypeId, id, serial or name throws. The unit must exist before
        /// its channel groups are parsed, because they resolve against unit.UnitType.
        /// </summary>
        public static Unit FromXml(XElement xmlUnit, Firmware firmware)
        {
            uint unitTypeId = xmlUnit.GetAttributeValue<uint?>("unitTypeId").ThrowIfHasNoValue().Value;
            var unitType = GetUnitType(firmware, unitTypeId);
            int? standardUnitVariantNumber = GetStandardUnitVariantNumber(xmlUnit);
            var unit = new Unit(unitType)
            {
                Id = xmlUnit.GetAttributeValue<byte?>("id").ThrowIfHasNoValue().Value,
                Serial = xmlUnit.GetAttributeValue<uint?>("serial").ThrowIfHasNoValue().Value,
                Name = xmlUnit.GetAttributeValue<string>("name").ThrowIfNull(),
                StandardUnitVariantNumber = standardUnitVariantNumber,
                StandardUnitModelName = xmlUnit.GetAttributeValue("standardUnitModelName", string.Empty)
            };

            var channelGroups = xmlUnit.Elements("unitChannelGroup").Select(cg => UnitChannelGroup.FromXml(cg, unit));
            unit.UnitChannelGroups = channelGroups.ToList();
            // Channel elements placed directly under the unit are gathered into an added
            // physical-channels group.
            if (xmlUnit.Elements("channel").Any())
            {
                unit.UnitChannelGroups.Add(UnitChannelGroup.GetPhysicalChannelsGroup(xmlUnit.Elements("channel"), unit));
            }

            // Treats hardware entries as equal by HardwareType.Id, so Union keeps only the first
            // entry for each id.
            var comparer = new GenericComparer<HardwareTypeSupport>(((x, y) => x.HardwareType.Id == y.HardwareType.Id), x => x.HardwareType.Id.GetHashCode());
            // Pairs every hardware type of the unit type with every XML hardwareType and parses id
            // and isSupported on each pair, so a missing attribute throws even where the ids
            // differ. Matching pairs are kept, and Union then adds the remaining types as
            // unsupported. Example: the type has ids 1 and 2 and the XML lists id 1 as supported,
            // giving 1 supported and 2 unsupported.
            unit.HardwareSupport = unitType.UnitHardwareTypes.SelectMany(uht => xmlUnit.Element("hardwareSupport").ThrowIfNull().Elements("hardwareType"), (uht, ht) => new { uht, ht })
                .Select(a => new { a, htid = a.ht.GetAttributeValue<uint?>("id").ThrowIfHasNoValue().Value })
                .Select(a => new { a, isSupported = a.a.ht.GetAttributeValue<bool?>("isSupported").ThrowIfHasNoValue().Value })
                .Where(a => a.a.htid == a.a.a.uht.Id)
                .Select(a => new HardwareTypeSupport(a.a.a.uht) { IsSupported = a.isSupported })
                .Union(unitType.UnitHardwareTypes.Select(uht => new HardwareTypeSupport(uht) { IsSupported = false }), comparer)
                .ToList();

            return unit;
        }

        private static UnitType GetUnitType(Firmware firmware, uint unitTypeId)
        {
            // Throws with the unit type id in the message when the firmware lacks that type.
            return firmware.UnitTypes.FirstOrDefault(ut => ut.Id == unitTypeId)
                .ThrowIfNull(string.Format("No unit type could be found in the current firmware with the id {0}.", unitTypeId));
        }

        private static int? GetStandardUnitVariantNumber(XElement xmlUnit)
        {
            return xmlUnit.GetAttributeValue<int?>("standardUnitVariantNumber", default(int?));
        }
    }
}
