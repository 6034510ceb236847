/*
 * Names a group of unit types by id, index and name, with an XML round trip and a clone.
 */
using System;
using System.Xml.Linq;
using EvveTra.Infrastructure.Xml;


namespace EvveTra.Studio.Model
{
    public class UnitTypeGroup : ICloneable
    {
        #region Properties

        public ushort Id { get; set; }
        public string Name { get; set; }
        public ushort Index { get; set; }

        #endregion Properties

        #region Constructor

        public UnitTypeGroup()
        {
        }

        public UnitTypeGroup(string name) : this()
        {
            Name = name;
        }
        #endregion Constructor

        public object Clone()
        {
            // A memberwise copy is enough because every property is a value type or a string.
            return MemberwiseClone();
        }

        public XElement ToXml()
        {
            // XAttribute throws ArgumentNullException when Name is null.
            XElement xml = new XElement("unitTypeGroup",
                new XAttribute("id", Id),
                new XAttribute("index", Index),
                new XAttribute("name", Name)
                );

            return xml;

        }
        public static UnitTypeGroup FromXml(XElement xml)
        {
            // Reads the same three attribute names that ToXml writes.
            var retVal = new UnitTypeGroup
            {
                Id = xml.GetAttributeValue<ushort>("id", false),
                Index = xml.GetAttributeValue<ushort>("index", false),
                Name = xml.GetAttributeValue<string>("name", false)
            };
            return retVal;
        }
    }
}
