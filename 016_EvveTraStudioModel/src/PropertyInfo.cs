/*
 * Describes a configurable property: a numeric id, names, an expression string, a forced-download
 * flag and a default value whose Data carries the property's data type. FromXml builds the data
 * type from its class name and then configures it from type-specific attributes: constraint and
 * limits or set values for numeric types, a length for the two string types. It then creates the
 * default value from that configured type and assembles the property. ToXml writes the same
 * attributes back from DefaultValue.DataType. Clone copies the scalar members and takes a cloned
 * default value.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using EvveTra.Infrastructure.Xml;

namespace EvveTra.Studio.Model
{
    public class PropertyInfo : ICloneable
    {
        /// <summary>
        /// Fixed property ids. The groups overlap in value, since Channel.ChannelSetting and
        /// MasterModule are both 2, so a raw id alone does not say which constant it matches.
        /// </summary>
        public class WellKnownId
        {
            public class Channel {
                public const int
                    MainChannelSetting = 1,
                    ChannelSetting = 2;
            }
            public const int
                MasterModule = 2;
        }

        public class WellKnownValue
        {
            public class MasterModuleProperty
            {
                public const int
                    Slave = 1,
                    MasterModule = 2,
                    SilentMasterModule = 3;
            }
        }

        public uint Id { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public Data DefaultValue { get; set; }
        public bool ForcedDownload { get; set; }

        public string ExpressionString { get; set; }

        /// <summary>
        /// Reads what ToXml writes: the data type by its class name with its constraint, set
        /// values or length, then the default value in that type.
        /// </summary>
        public static PropertyInfo FromXml(XElement xml)
        {
            // The type comes first. The constraint and length attributes below configure it, and
            // the default value is then built from the finished type, so the percentage conversion
            // further down runs on the configured type.
            var dataType = DataType.CreateType(xml.GetAttributeValue<string>("dataType", false));
            if (dataType is NumericType numType)
            {
                numType.ConstraintType = xml.GetAttributeValue<Constraint>("constraintType");
                // Only Interval and Set carry extra attributes; any other constraint reads nothing
                // more, and ForcePercentageInput is read only in the Interval case.
                switch (numType.ConstraintType)
                {
                    case Constraint.Interval:
                        numType.MinValue = xml.GetAttributeValue<long>("minValue");
                        numType.MaxValue = xml.GetAttributeValue<long>("maxValue");
                        numType.ForcePercentageInput = xml.GetAttributeValue<bool>("forcePercentageInput");
                        break;
                    case Constraint.Set:
                        // Each child setValue becomes one entry in document order; text and
                        // visibilityExpression fall back to empty strings, while key has no
                        // fallback given.
                        numType.SetValues = xml.Element("setValues").Elements("setValue").Select(sv => new SetValue
                        {
                            Key = sv.GetAttributeValue<long>("key"),
                            Text = sv.GetAttributeValue("text", string.Empty),
                            VisibilityExpression = sv.GetAttributeValue("visibilityExpression", string.Empty)
                        }).ToList();
                        break;
                }
            }
            else if (dataType is StringType strType)
            {
                strType.Length = xml.GetAttributeValue<int>("length");
            }
            else if (dataType is StringUTF16LEType utf16Type)
            {
                utf16Type.MaxLength = xml.GetAttributeValue<int>("maxlength");
            }

            // Without a defaultValue attribute, the default keeps whatever the Data constructor
            // gives it and no percentage is computed.
            var defaultValue = new Data(dataType);
            var value = xml.GetAttributeValue<string>("defaultValue");
            if (value != null)
            {
                defaultValue.Value = value;
                // As Data does for its first value: the percentage follows the value.
                if (dataType is NumericType percentageType && percentageType.ForcePercentageInput)
                {
                    defaultValue.Percentage = percentageType.ConvertValueToPercentage((long)defaultValue.Value);
                }
            }

            return new PropertyInfo
            {
                Id = xml.GetAttributeValue<uint>("id"),
                Name = xml.GetAttributeValue<string>("name"),
                DisplayName = xml.GetAttributeValue<string>("displayName"),
                DefaultValue = defaultValue,
                ExpressionString = xml.GetAttributeValue<string>("expressionstring"),
                ForcedDownload = xml.GetAttributeValue<bool>("forcedDownload")
            };
        }

        public XElement ToXml() {
            // The data type travels inside the default value, so DefaultValue must be set before
            // writing.
            var dataType = DefaultValue.DataType;

            // Every base attribute is always written, with null or empty strings as empty
            // attributes. dataType is the class name, which FromXml passes back to
            // DataType.CreateType.
            var xProperty = new XElement("property",
                new XAttribute("id", Id),
                new XAttribute("name", string.IsNullOrEmpty(Name)?string.Empty:Name),
                new XAttribute("displayName", string.IsNullOrEmpty(DisplayName)?string.Empty:DisplayName),
                new XAttribute("dataType", dataType.GetType().Name),
                new XAttribute("defaultValue", DefaultValue.Value==null?string.Empty:DefaultValue.Value),
                new XAttribute("expressionstring", string.IsNullOrEmpty(ExpressionString)?string.Empty:ExpressionString),
                new XAttribute("forcedDownload", ForcedDownload));

            // add additional data type specific attributes
            if (dataType is NumericType) {
                var numType = dataType as NumericType;
                // constraintType is written for every numeric type; the per-constraint attributes
                // follow in the same two cases that FromXml reads.
                xProperty.Add(new XAttribute("constraintType", numType.ConstraintType));
                switch (numType.ConstraintType)
                {
                    case Constraint.Interval:
                        xProperty.Add(new XAttribute("minValue", numType.MinValue));
                        xProperty.Add(new XAttribute("maxValue", numType.MaxValue));
                        xProperty.Add(new XAttribute("forcePercentageInput", numType.ForcePercentageInput));
                        break;
                    case Constraint.Set:
                        // A null VisibilityExpression is written as an empty string, matching the
                        // empty fallback on reading.
                        xProperty.Add(new XElement("setValues",
                            numType.SetValues.Select(sv => new XElement("setValue",
                                                                       new XAttribute("key", sv.Key),
                                                                       new XAttribute("text", sv.Text),
                                                                       new XAttribute("visibilityExpression", sv.VisibilityExpression??"")))));
                        break;
                }

            } else if (dataType is StringType) {
                var strType = dataType as StringType;
                // Only the type matching the object's class adds its size attribute, length or
                // maxlength, mirroring the branches in FromXml.
                xProperty.Add(new XAttribute("length", strType.Length));
            } else if (dataType is StringUTF16LEType) {
                var strType = dataType as StringUTF16LEType;
                xProperty.Add(new XAttribute("maxlength", strType.MaxLength));
            }

            return xProperty;
        }
        public object Clone()
        {
            // DefaultValue is replaced by its own Clone result rather than shared; the other
            // members are copied as they are.
            return new PropertyInfo
            {
                Id = Id,
                DefaultValue = (Data) DefaultValue.Clone(),
                DisplayName = DisplayName,
                Name = Name,
                ExpressionString = ExpressionString,
                ForcedDownload = ForcedDownload
            };
        }
    }
}
