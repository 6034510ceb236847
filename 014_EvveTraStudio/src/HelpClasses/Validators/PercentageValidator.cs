/*
 * Accepts text that parses as a double between 0 and 100 inclusive. "100" passes, "100.5" and "-1"
 * fail with the range error, and text that does not parse fails with the format error.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.HelpClasses.Validators
{
    public class PercentageValidator: ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            double d;

            // Parsing uses the current culture, not the cultureInfo argument.
            if (Double.TryParse((string)value, out d))
            {
                if (d < 0 || d > 100)
                {
                    return new ValidationResult(false, PropertyEditorRes.PercentageOutOfRangeErrorMessage);
                }
                else
                {
                    return new ValidationResult(true, null);
                }
            }
            else
            {
                return new ValidationResult(false, CommonRes.InputStringNotInCorrectFormatErrorMessage);
            }
        }
    }
}
