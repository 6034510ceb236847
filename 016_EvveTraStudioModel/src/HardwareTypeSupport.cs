/*
 * Records whether one hardware type is supported, alongside a second flag for the previous state;
 * both flags start true. Two records are compatible only when they name the same hardware id and
 * have the same IsSupported value, and clones share the same HardwareType object.
 */
using System;
using System.Xml.Linq;

namespace EvveTra.Studio.Model {
    public class HardwareTypeSupport : ICloneable {
        public static bool IsHardwareSupportCompatible(HardwareTypeSupport hts, HardwareTypeSupport hts2)
        {
            return hts.HardwareType.Id == hts2.HardwareType.Id && hts.IsSupported == hts2.IsSupported;
        }

        #region ICloneable Members

        public HardwareType HardwareType { get; }

        public bool IsSupported { get; set;}

        public bool OldIsSupported { get; set; }

        public HardwareTypeSupport(HardwareType hardwareType)
        {
            HardwareType = hardwareType;
            IsSupported = true;
            OldIsSupported = true;
        }

        public object Clone() {
            var clone = new HardwareTypeSupport(HardwareType) {
                IsSupported = IsSupported,
                OldIsSupported = OldIsSupported
            };
            return clone;
        }
        #endregion

        /// <summary>
        /// Only the id and the current flag are written; OldIsSupported is not serialized.
        /// </summary>
        public XElement ToXml()
        {
            return new XElement("hardwareType",
                new XAttribute("id", HardwareType.Id),
                new XAttribute("isSupported", IsSupported));
        }
    }
}
