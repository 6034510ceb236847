/*
 * Describes a signal: id, Guid, name and short form, input or output type, an integer default
 * value, its data type, flags, an expression string and status animation settings. FromXml and
 * ToXml map it to an element whose name records the type and whose attributes carry the rest.
 * Animation settings are an optional child element that SignalStatusAnimationSettings reads and
 * writes itself. Clone gives a copy with its own data type and animation settings but the same
 * Guid.
 */
using System;
using System.Drawing;
using System.Xml.Linq;
using EvveTra.Infrastructure.Xml;

namespace EvveTra.Studio.Model
{
    public class SignalInfo : ICloneable
    {
        /// <summary>
        /// A new signal gets both expression-type flags set to true, the same fallback FromXml uses
        /// for missing attributes. It also gets a fresh Guid and animation settings that start
        /// disabled.
        /// </summary>
        public SignalInfo()
        {
            ShortFormIsExpressionType = true;
            NameIsExpressionType = true;
            Guid = Guid.NewGuid();
            AnimationSettings = new SignalStatusAnimationSettings();
        }

        public int Id { get; set; }

        public Guid Guid { get; set; }

        public string Name { get; set; }

        public string ShortForm { get; set; }

        public SignalType Type { get; set; }

        public int DefaultValue { get; set; }

        public DataType DataType { get; set; }

        public bool IsHidden { get; set; }

        public bool ShortFormIsExpressionType { get; set; }

        public bool NameIsExpressionType { get; set; }

        public string ExpressionString { get; set; }

        public SignalStatusAnimationSettings AnimationSettings { get; set; }

        /// <summary>
        /// Reads what ToXml writes. The element name gives the type ("inputSignal" or "input" is
        /// an input, anything else an output); the data type is named by its class.
        /// </summary>
        public static SignalInfo FromXml(XElement xml)
        {
            // The animation element is optional; without it, the signal gets fresh settings that
            // are disabled.
            var animationSettingsXml = xml.Element("statusAnimationSettings");
            return new SignalInfo
            {
                Id = xml.GetAttributeValue<int>("id"),
                Guid = xml.GetAttributeValue("guid", Guid.NewGuid()),
                Name = xml.GetAttributeValue<string>("name"),
                ShortForm = xml.GetAttributeValue<string>("shortForm"),
                Type = xml.Name.LocalName.StartsWith("input") ? SignalType.Input : SignalType.Output,
                DefaultValue = xml.GetAttributeValue<int>("defaultValue"),
                DataType = DataType.CreateType(xml.GetAttributeValue<string>("dataType", false)),
                IsHidden = xml.GetAttributeValue<bool>("isHidden"),
                ExpressionString = xml.GetAttributeValue<string>("ExpressionString"),
                ShortFormIsExpressionType = xml.GetAttributeValue<bool?>("shortFormIsExpressionType") ?? true,
                NameIsExpressionType = xml.GetAttributeValue<bool?>("nameIsExpressionType") ?? true,
                AnimationSettings = animationSettingsXml != null
                    ? SignalStatusAnimationSettings.FromXml(animationSettingsXml)
                    : new SignalStatusAnimationSettings()
            };
        }

        public XElement ToXml(string elementName = null)
        {
            // When elementName is given it replaces the type-based name; see FromXml for how the
            // type is recovered from it.
            var xSignal = new XElement(elementName ?? (Type == SignalType.Input ? "inputSignal" : "outputSignal"),
                new XAttribute("id", Id),
                new XAttribute("guid", Guid),
                new XAttribute("name", Name ?? string.Empty),
                new XAttribute("shortForm", ShortForm ?? string.Empty),
                new XAttribute("defaultValue", DefaultValue),
                new XAttribute("dataType", DataType.GetType().Name),
                new XAttribute("isHidden", IsHidden),
                new XAttribute("ExpressionString", ExpressionString ?? string.Empty),
                new XAttribute("shortFormIsExpressionType", ShortFormIsExpressionType),
                new XAttribute("nameIsExpressionType", NameIsExpressionType));

            // Disabled settings are not written, and FromXml then creates fresh defaults, so their
            // other values do not survive a save and load.
            if (AnimationSettings.IsEnabled) {
                xSignal.Add(AnimationSettings.ToXml()); 
            }

            return xSignal;
        }

        public object Clone()
        {
            // DataType and AnimationSettings are cloned; the Guid is copied, so the clone carries
            // the original's identity.
            return new SignalInfo
            {
                Id = Id,
                Guid = Guid,
                DataType = (DataType) DataType.Clone(),
                DefaultValue = DefaultValue,
                IsHidden = IsHidden,
                Name = Name,
                ShortForm = ShortForm,
                Type = Type,
                ExpressionString = ExpressionString,
                ShortFormIsExpressionType = ShortFormIsExpressionType,
                NameIsExpressionType = NameIsExpressionType,
                AnimationSettings = (SignalStatusAnimationSettings)AnimationSettings.Clone()
            };
        }
    }

    /// <summary>
    /// Status animation for a signal, written as a statusAnimationSettings child element and read
    /// back attribute by attribute.
    /// </summary>
    public class SignalStatusAnimationSettings : ICloneable
    {
        public bool IsEnabled { get; set; }

        public SignalStatusReportType ReportType { get; set; }

        public int StatusValueStartBit { get; set; }

        public SignalAnimationType AnimationType { get; set; }

        public Color Color { get; set; }

        public SignalAnimationRepetitionType RepetitionType { get; set; }

        public int Repetitions { get; set; }

        public static SignalStatusAnimationSettings FromXml(XElement xml) {
            var settings = new SignalStatusAnimationSettings();
            settings.IsEnabled = xml.GetAttributeValue<bool>("isEnabled");
            // Enums are written by name in ToXml and parsed here with Enum.Parse, which is
            // case-sensitive and throws on a missing or unknown name. All three enum attributes
            // are therefore required.
            settings.ReportType = (SignalStatusReportType)Enum.Parse(typeof(SignalStatusReportType), xml.GetAttributeValue<string>("reportType"));
            settings.StatusValueStartBit = xml.GetAttributeValue<int>("statusValueStartBit");
            settings.AnimationType = (SignalAnimationType)Enum.Parse(typeof(SignalAnimationType), xml.GetAttributeValue<string>("animationType"));
            // The colour goes through its HTML text form with ColorTranslator in both directions.
            settings.Color = ColorTranslator.FromHtml(xml.GetAttributeValue<string>("color"));
            settings.RepetitionType = (SignalAnimationRepetitionType)Enum.Parse(typeof(SignalAnimationRepetitionType), xml.GetAttributeValue<string>("repetitionType"));
            settings.Repetitions = xml.GetAttributeValue<int>("repetitions");

            return settings;
        }

        public XElement ToXml() {
            return new XElement("statusAnimationSettings",
                new XAttribute("isEnabled", IsEnabled),
                new XAttribute("reportType", ReportType),
                new XAttribute("statusValueStartBit", StatusValueStartBit),
                new XAttribute("animationType", AnimationType),
                new XAttribute("color", ColorTranslator.ToHtml(Color)),
                new XAttribute("repetitionType", RepetitionType),
                new XAttribute("repetitions", Repetitions));
        }

        public object Clone() {
            // Every member is a value type, so this field-by-field copy is complete.
            return new SignalStatusAnimationSettings() {
                IsEnabled = IsEnabled,
                ReportType = ReportType,
                StatusValueStartBit = StatusValueStartBit,
                AnimationType = AnimationType,
                Color = Color,
                RepetitionType = RepetitionType,
                Repetitions = Repetitions
            };
        }
    }
}
