/*
 * Describes a standard unit: a variant number, article number, model name, whether it can be added
 * to projects, a Unit, and per-hardware-type match settings. FromXml requires the variant number,
 * supplies fallbacks for the other attributes and reads the unit with the given firmware. ToXml
 * writes them back with the settings sorted. The constructor and Clone both copy the Unit, so a
 * standard unit keeps its own instance.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Xml.Linq;
using EvveTra.Infrastructure.Exceptions;
using EvveTra.Infrastructure.Xml;

namespace EvveTra.Studio.Model
{
    public partial class StandardUnit : ICloneable
    {
        /// <summary>
        /// For one hardware type, whether it is excluded when matching; read and written as a
        /// hardwareMatchSetting element.
        /// </summary>
        public class HardwareMatchSetting : ICloneable
        {
            public int HardwareTypeId { get; set; }

            public bool ExcludeInMatch { get; set; }

            public static HardwareMatchSetting FromXml(XElement xml)
            {
                // Both attributes are required, so a missing one makes reading fail instead of
                // falling back to a default.
                var setting = new HardwareMatchSetting()
                {
                    HardwareTypeId = xml.GetAttributeValue<int?>("hardwareTypeId").ThrowIfHasNoValue().Value,
                    ExcludeInMatch = xml.GetAttributeValue<bool?>("excludeInMatch").ThrowIfHasNoValue().Value
                };

                return setting;
            }

            public XElement ToXml()
            {
                return new XElement("hardwareMatchSetting",
                    new XAttribute("hardwareTypeId", HardwareTypeId),
                    new XAttribute("excludeInMatch", ExcludeInMatch));
            }

            public object Clone()
            {
                // Only value-type members, so a memberwise copy is complete.
                return this.MemberwiseClone();
            }
        }

        /// <summary>
        /// Leaves Unit and HardwareMatchSettings null. ToXml and Clone dereference both, so set
        /// them before calling either.
        /// </summary>
        public StandardUnit()
        {
        }

        public StandardUnit(int variantNumber, string articleNumber, string modelName, bool addableInProjects, Unit unit, List<HardwareMatchSetting> hardwareMatchSettings)
        {
            VariantNumber = variantNumber;
            ArticleNumber = articleNumber;
            ModelName = modelName;
            AddableInProjects = addableInProjects;
            // The unit is cloned, but this list is stored as given, so it stays shared with the
            // caller.
            HardwareMatchSettings = hardwareMatchSettings;
            Unit = (Unit)unit.Clone();
        }

        public int VariantNumber { get; set; }

        public string ArticleNumber { get; set; }

        public string ModelName { get; set; }

        public bool AddableInProjects { get; set; }

        public Unit Unit { get; set; }

        public List<HardwareMatchSetting> HardwareMatchSettings { get; set; }

        public static StandardUnit FromXml(XElement xml, Firmware firmware)
        {
            var xmlMatches = xml.Element("hardwaresToMatch");
            var variantNumber = xml.GetAttributeValue<int?>("variantNumber").ThrowIfHasNoValue().Value;
            var articleNumber = xml.GetAttributeValue("articleNumber", string.Empty);
            var modelName = xml.GetAttributeValue("modelName", string.Empty);
            // A missing addableInProjects attribute counts as true.
            var addableInProject = ParseAddableInProject(xml);

            var unit = Unit.FromXml(xml.Element("unit"), firmware);
            // Every child element of hardwaresToMatch is read as a setting, whatever its name; a
            // missing element gives an empty list.
            var hardwareMatchSettings = xmlMatches?.Elements().Select(HardwareMatchSetting.FromXml).ToList();

            if (hardwareMatchSettings == null)
                hardwareMatchSettings = new List<HardwareMatchSetting>();

            return new StandardUnit(variantNumber, articleNumber, modelName, addableInProject, unit, hardwareMatchSettings);
        }

        /// <summary>
        /// Files written before the flag existed have no attribute; their standard units stay
        /// addable.
        /// </summary>
        private static bool ParseAddableInProject(XElement xml)
        {
            return xml.GetAttributeValue<bool?>("addableInProjects") ?? true;
        }

        public XElement ToXml()
        {
            // Settings are written sorted by HardwareTypeId, so ids 5 then 2 come out as 2, 5; the
            // list in memory keeps its order.
            return new XElement("standardUnit",
                new XAttribute("variantNumber", VariantNumber),
                new XAttribute("articleNumber", ArticleNumber ?? string.Empty),
                new XAttribute("modelName", ModelName ?? string.Empty),
                new XAttribute("addableInProjects", AddableInProjects),
                new XElement("hardwaresToMatch", HardwareMatchSettings.OrderBy(x=>x.HardwareTypeId).Select(hwtm => hwtm.ToXml())),
                Unit.ToXml());
        }

        public object Clone()
        {
            // MemberwiseClone copies the numbers, flag and strings. Unit and the list are then
            // replaced by copies, so the clone shares neither.
            var cloned = (StandardUnit)MemberwiseClone();
            cloned.Unit = (Unit)Unit.Clone();
            cloned.HardwareMatchSettings = HardwareMatchSettings.Select(s => (HardwareMatchSetting)s.Clone()).ToList();
            return cloned;
        }
    }
}
