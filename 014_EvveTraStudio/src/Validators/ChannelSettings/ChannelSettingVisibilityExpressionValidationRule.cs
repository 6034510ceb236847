using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.Validators.ChannelSettings
{
    /// <summary>
    /// A channel setting's visibility expression may use hwN for the channel group's hardware
    /// types, uhwN for the unit type's hardware types and channelnr; it must evaluate to a bool.
    /// An empty expression is accepted.
    /// </summary>
    public class ChannelSettingVisibilityExpressionValidationRule : ValidationRule
    {
        public IEnumerable<HardwareType> AvailableChannelHardwareTypes { get; set; }

        public IEnumerable<HardwareType> AvailableUnitTypeHardwareTypes { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var expression = (value ?? string.Empty).ToString();
            if (string.IsNullOrEmpty(expression))
                return ValidationResult.ValidResult;

            try
            {
                // Evaluates once with sample values: channelnr is 1 and every known hardware
                // identifier is true. An unknown identifier throws, and that fails validation.
                ExpressionEvaluator.Evaluate(expression, GetIdentifierValue);
                return ValidationResult.ValidResult;
            }
            catch (Exception ex)
            {
                // The evaluator's message is appended so the user sees what went wrong.
                return new ValidationResult(false, ComponentEditorRes.ValidationErrorInvalidExpressionText + ": " + ex.Message);
            }
        }

        private object GetIdentifierValue(string identifier)
        {
            if (identifier == "channelnr")
                return 1L;

            if (identifier.StartsWith("uhw") && HasHardwareType(AvailableUnitTypeHardwareTypes, "uhw", identifier))
                return true;

            if (identifier.StartsWith("hw") && HasHardwareType(AvailableChannelHardwareTypes, "hw", identifier))
                return true;

            throw new ArgumentException("Unknown identifier " + identifier);
        }

        private static bool HasHardwareType(IEnumerable<HardwareType> hardwareTypes, string prefix, string identifier)
        {
            // Example: a hardware type with Id 3 matches hw3 or uhw3. The comparison is
            // case-sensitive, so HW3 is unknown. A null list makes every such identifier unknown.
            return hardwareTypes != null && hardwareTypes.Any(hw => $"{prefix}{hw.Id}" == identifier);
        }
    }
}
