/*
 * Describes one kind of firmware component: its identity, revision, signals, properties,
 * compatibility values and required master unit types. It also converts the description to and
 * from XML. FromXml needs the firmware's component groups loaded first, because a unit component
 * finds its group through the groupId attribute. ToXml writes groupId back only for unit
 * components that have a group. Id and Revision are packed into one 64-bit UniqueId, and Clone
 * gives the copy its own collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using EvveTra.Infrastructure;
using EvveTra.Infrastructure.Exceptions;
using EvveTra.Infrastructure.Xml;

namespace EvveTra.Studio.Model
{
    public class ComponentInfo
    {
        public enum WellKnownId : int
        {
            And2 = 2,
            UnitFuseMonitorAndReset = 1030,
            Connect50 = 8198
        }

        public uint Id { get; set; }

        /// <summary>
        /// Recomputed on each read, so a change to Id or Revision shows up at once.
        /// </summary>
        public ulong UniqueId => CreateUniqueId(Id, Revision);

        public string Name { get; set; }

        public ComponentType Type { get; set; }

        public string ShortForm { get; set; }

        public byte Revision { get; set; }

        public bool IsNewRevision { get; set; }

        public bool IsNewComponent { get; set; }

        public string RequiredFirmwareVersion { get; set; }

        public string Description { get; set; }

        public ComponentInfoGroup Group { get; set; }

        public List<SignalInfo> InputSignals { get; set; }

        public List<SignalInfo> OutputSignals { get; set; }

        public List<PropertyInfo> Properties { get; set; }

        public List<ulong> Compatibilities { get; set; }

        public List<byte> RequiredMasterUnitTypeIds { get; set; }

        /// <summary>
        /// Every list starts empty rather than null and Revision starts at 1. This lets ToXml call
        /// Select on the collections of a fresh instance without failing.
        /// </summary>
        public ComponentInfo(ComponentInfoGroup group = null)
        {
            InputSignals = new List<SignalInfo>();
            OutputSignals = new List<SignalInfo>();
            Properties = new List<PropertyInfo>();
            Compatibilities = new List<ulong>();
            RequiredMasterUnitTypeIds = new List<byte>();
            Revision = 1;
            Group = group;
        }

        /// <summary>
        /// Puts the four bytes of id and the four bytes of revision side by side and reads them
        /// back as one ulong. BitConverter uses the machine's byte order. On a little-endian
        /// machine id fills the low 32 bits and revision the high 32, so id 2 with revision 1 gives
        /// 0x0000000100000002, which is 4294967298.
        /// </summary>
        public static ulong CreateUniqueId(uint id, int revision)
        {
            var bitArray = BitConverter.GetBytes(id).Concat(BitConverter.GetBytes(revision)).ToArray();
            return BitConverter.ToUInt64(bitArray, 0);
        }

        /// <summary>
        /// Reads the type first because only UnitComponent needs a group. For that type the groupId
        /// attribute must match a group already in firmware.ComponentGroups, or an Exception is
        /// thrown; other types keep a null group. Missing compatibilities and
        /// requiredMasterUnitTypes elements become empty lists, but the properties element has no
        /// such fallback. isNewRevision and isNewComponent default to false when the attribute is
        /// absent.
        /// </summary>
        public static ComponentInfo FromXml(XElement xml, Firmware firmware)
        {
            const string format = "Xml was null.";

            ComponentInfoGroup group = null;
            switch (xml.GetAttributeValue<ComponentType>("type"))
            {
                case ComponentType.UnitComponent:
                    uint groupId = xml.GetAttributeValue<uint>("groupId");
                    group = firmware.ComponentGroups.FirstOrDefault(cg => cg.Id == groupId);
                    if (group == null)
                        throw new Exception($"Group with id {groupId} cannot be found.");
                    break;
            }

            var info = new ComponentInfo(group)
            {
                RequiredFirmwareVersion = xml.GetAttributeValue<string>("requiredFirmwareVersion"), 
                RequiredMasterUnitTypeIds = GetRequiredMasterUnitTypeIds(xml), 
                Compatibilities = GetCompatibilities(xml), 
                Description = xml.GetAttributeValue<string>("description"), 
                Name = xml.GetAttributeValue<string>("name"),
                Id = xml.GetAttributeValue<uint>("id"),
                Type = xml.GetAttributeValue<ComponentType>("type"),
                Revision = xml.GetAttributeValue<byte>("revision"),
                ShortForm = xml.GetAttributeValue<string>("shortForm"),
                InputSignals = GetComponentInputSignals(xml.ThrowIfNull(format)),
                OutputSignals = GetComponentOutputSignals(xml.ThrowIfNull(format)),
                IsNewRevision = xml.GetAttributeValue<bool?>("isNewRevision") ?? false,
                IsNewComponent = xml.GetAttributeValue<bool?>("isNewComponent") ?? false, 
                Properties =
                    xml.Element("properties")
                        .ThrowIfNull(nameof(xml.Element))
                        .Elements("property")
                        .Select(PropertyInfo.FromXml)
                        .ToList()
            };

            return info;
        }

        /// <summary>
        /// Returns a new empty list when the element is missing, so the caller never gets null.
        /// Each compatibility child adds its uniqueId value, in document order.
        /// </summary>
        private static List<ulong> GetCompatibilities(XElement rootXml)
        {
            var compatibilitiesXml = rootXml.Element("compatibilities");
            if (compatibilitiesXml == null)
                return new List<ulong>();

            return compatibilitiesXml.Elements("compatibility")
                .Select(cmpxml => cmpxml.GetAttributeValue<ulong>("uniqueId"))
                .ToList();
        }

        /// <summary>
        /// Same pattern as GetCompatibilities: an absent element gives an empty list, and each
        /// unitType child adds its id as a byte.
        /// </summary>
        private static List<byte> GetRequiredMasterUnitTypeIds(XElement rootXml)
        {
            var requiredMasterUnitTypesXml = rootXml.Element("requiredMasterUnitTypes");
            if (requiredMasterUnitTypesXml == null)
                return new List<byte>();

            return requiredMasterUnitTypesXml.Elements("unitType")
                .Select(xml => xml.GetAttributeValue<byte>("id"))
                .ToList();
        }

        /// <summary>
        /// Accepts two layouts. outputSignals/outputSignal is used when that element exists,
        /// otherwise outputs/output. The element is already known to exist in the first branch.
        /// When neither element exists, the result is not an empty signal list.
        /// </summary>
        private static List<SignalInfo> GetComponentOutputSignals(XElement xml)
        {
            var signalsXml = xml.Element("outputSignals") != null
                ? xml.Element("outputSignals").ThrowIfNull("Expected object to not be null.").Elements("outputSignal")
                : xml.Element("outputs").ThrowIfNull("Expected object to not be null.").Elements("output");

            return signalsXml.Select(SignalInfo.FromXml).ToList();
        }

        /// <summary>
        /// Mirror of GetComponentOutputSignals: inputSignals/inputSignal is used first, with
        /// inputs/input as the fallback.
        /// </summary>
        private static List<SignalInfo> GetComponentInputSignals(XElement xml)
        {
            var signalsXml = xml.Element("inputSignals") != null
                ? xml.Element("inputSignals").ThrowIfNull("Expected object to not be null.").Elements("inputSignal")
                : xml.Element("inputs").ThrowIfNull("Expected object to not be null.").Elements("input");

            return signalsXml.Select(SignalInfo.FromXml).ToList();
        }

        public XElement ToXml(string elementName = "component")
        {
            // Null strings are written as empty attributes, except requiredFirmwareVersion, which is
            // omitted when null. Signals are always written under the inputSignals and outputSignals names.
            var res = new XElement(elementName,
                new XAttribute("id", Id),
                new XAttribute("name", string.IsNullOrEmpty(Name) ? string.Empty : Name),
                new XAttribute("type", Type),
                new XAttribute("shortForm", string.IsNullOrEmpty(ShortForm) ? string.Empty : ShortForm),
                new XAttribute("description", string.IsNullOrEmpty(Description) ? string.Empty : Description),
                new XAttribute("revision", Revision),
                new XAttribute("isNewRevision", IsNewRevision),
                new XAttribute("isNewComponent", IsNewComponent),
                RequiredFirmwareVersion != null ? new XAttribute("requiredFirmwareVersion", RequiredFirmwareVersion) : null,
                new XElement("inputSignals", InputSignals.Select(i => i.ToXml(null))),
                new XElement("outputSignals", OutputSignals.Select(o => o.ToXml(null))),
                new XElement("properties", Properties.Select(p => p.ToXml())),
                new XElement("compatibilities", Compatibilities.Select(uniqueId => 
                    new XElement("compatibility", new XAttribute("uniqueId", uniqueId)))),
                new XElement("requiredMasterUnitTypes", RequiredMasterUnitTypeIds.Select(typeId => 
                    new XElement("unitType", new XAttribute("id", typeId))))
            );

            // Matches FromXml, which reads groupId only for unit components. A unit component
            // whose Group is null is written without the attribute.
            if (Type == ComponentType.UnitComponent && Group != null)
            {
                res.Add(new XAttribute("groupId", Group.Id));
            }

            return res;
        }

        /// <summary>
        /// Starts from a shallow copy, then gives every list a new instance so edits to the copy's
        /// collections leave the original alone. Properties and signals are cloned item by item;
        /// the id lists only need copying because ulong and byte are value types. Group stays the
        /// same reference unless getComponentGroup is given. In that case the copy gets whatever
        /// group the callback returns for the original group's Id, or null when the original has no
        /// group.
        /// </summary>
        public object Clone(System.Func<uint, ComponentInfoGroup> getComponentGroup = null)
        {
            var prop = (ComponentInfo) MemberwiseClone();
            prop.Compatibilities = new List<ulong>(Compatibilities);
            prop.Properties = Properties.Select(p => (PropertyInfo) p.Clone()).ToList();
            prop.OutputSignals = OutputSignals.Select(o => (SignalInfo) o.Clone()).ToList();
            prop.InputSignals = InputSignals.Select(i => (SignalInfo) i.Clone()).ToList();
            prop.Group = getComponentGroup != null && Group != null ? getComponentGroup(Group.Id) : Group;
            prop.RequiredMasterUnitTypeIds = new List<byte>(RequiredMasterUnitTypeIds);
            return prop;
        }
    }
}
