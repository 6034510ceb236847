/*
 * Holds a named group of components with a numeric Id and converts it to and from a componentGroup
 * XML element. The constructor always takes a new Id from the firmware. FromXml then overwrites
 * that Id with the stored one, so loading still calls GetNewComponentGroupId once per group. Clone
 * is a shallow copy, which is enough for a uint and a string.
 */
using System;
using EvveTra.Infrastructure.Xml;

namespace EvveTra.Studio.Model
{
    public class ComponentInfoGroup : ICloneable
    {
        public enum WellKnownId : uint
        {
            Legacy = 0x10
        }

        public uint Id { get; set; }

        public string Name { get; set; }

        public ComponentInfoGroup(string name, Firmware firmware)
        {
            Name = name;
            Id = firmware.GetNewComponentGroupId();
        }

        public static ComponentInfoGroup FromXml(System.Xml.Linq.XElement xml, Firmware firmware)
        {
            return new ComponentInfoGroup(xml.GetAttributeValue<string>("name"), firmware)
            {
                Id = xml.GetAttributeValue<uint>("id")
            };
        }

        public System.Xml.Linq.XElement ToXml()
        {
            return new System.Xml.Linq.XElement("componentGroup",
                new System.Xml.Linq.XAttribute("id", Id),
                new System.Xml.Linq.XAttribute("name", Name)
            );
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
