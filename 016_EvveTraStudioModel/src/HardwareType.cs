/*
 * Describes one hardware type by name, abbreviation and numeric id, with change notification for
 * data binding and an extra IdChanged event that carries the old and new id. FromXml and ToXml map
 * it to a hardwareType element. Clone copies the three values into a new instance, which has none
 * of the original's event subscribers.
 */
using System;
using System.Xml.Linq;
using EvveTra.Infrastructure.Xml;
using GalaSoft.MvvmLight;

namespace EvveTra.Studio.Model {
    public class HardwareType : ViewModelBase, ICloneable {
        private string _name;
        private string _abbreviation;
        private uint _id;

        public string Name {
            get { return _name; }
            set { Set(() => Name, ref _name, value); }
        }

        public string Abbreviation {
            get { return _abbreviation; }
            set { Set(() => Abbreviation, ref _abbreviation, value); }
        }

        /// <summary>
        /// The previous id is captured before Set overwrites it. IdChanged is raised on every
        /// assignment, even when the new id equals the old one.
        /// </summary>
        public uint Id {
            get { return _id; }
            set {
                var oldId = _id;
                Set(() => Id, ref _id, value);
                RaiseIdChanged(oldId, value);
            }
        }

        /// <summary>
        /// The arguments are the old id, then the new id.
        /// </summary>
        public event Action<uint,uint> IdChanged;

        private void RaiseIdChanged(uint oldId, uint newId)
        {
            IdChanged?.Invoke(oldId, newId);
        }

        public static HardwareType FromXml(XElement xml)
        {
            // Name and id must be present (not optional); abbreviation is optional.
            var hardwareType = new HardwareType {
                Name = xml.GetAttributeValue<string>("name", false),
                Abbreviation = xml.GetAttributeValue<string>("abbreviation", true),
                Id = xml.GetAttributeValue<uint>("id", false)
            };
            return hardwareType;
        }

        /// <summary>
        /// A null name or abbreviation is written as an empty attribute, so it reads back as empty
        /// text rather than null.
        /// </summary>
        public XElement ToXml() {
            return new XElement("hardwareType",
                new XAttribute("name", (Name ?? String.Empty)),
                new XAttribute("abbreviation", (Abbreviation ?? String.Empty)),
                new XAttribute("id", Id));
        }

        public object Clone() {
            var clone = new HardwareType {
                Name = Name, 
                Abbreviation = Abbreviation,
                Id = Id
            };
            return clone;
        }

        public class WellKnownId
        {
            public const int MasterModuleCapability = 31;
            public const int ActiveMasterFunctionEngaged = 30;
            public const int ActiveStandAloneMasterFunctionEngaged = 2;
        }
    }
}
