using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels.Resources;
using Expressions = Math.Expressions;

namespace EvveTra.Studio.Validators.UnitSettingsValidators
{
    /// <summary>
    /// Checks a unit type's number-of-components or memory-usage expression: every identifier
    /// must be hwN for one of the unit type's hardware types, and the expression must give a
    /// number. An empty expression is accepted (the limit is then 0).
    /// </summary>
    public class HardwareExpressionValidationRule : ValidationRule
    {
        public IEnumerable<HardwareType> AvailableHardwareTypes { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var expressionString = (value ?? string.Empty).ToString();
            if (string.IsNullOrEmpty(expressionString))
                return ValidationResult.ValidResult;

            try
            {
                var expression = new Expressions.Expression(expressionString);
                foreach (var identifier in expression.GetVariableIdentifiers())
                {
                    if (AvailableHardwareTypes == null || !AvailableHardwareTypes.Any(hw => $"hw{hw.Id}" == identifier))
                        throw new ArgumentException("Unknown identifier " + identifier);

                    expression.SetVariableValue(identifier, true);
                }

                Convert.ToInt64(expression.Evaluate(), CultureInfo.InvariantCulture);
                return ValidationResult.ValidResult;
            }
            catch (Exception ex)
            {
                return new ValidationResult(false, ComponentEditorRes.ValidationErrorInvalidExpressionText + ": " + ex.Message);
            }
        }
    }
}
