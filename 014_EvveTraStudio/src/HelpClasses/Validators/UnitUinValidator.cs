/*
 * Accepts any text that parses as a uint. Anything else, including "-1" or "4294967296", fails
 * with a message formatted with the bounds 0 and uint.MaxValue.
 */
using System;
using System.Windows.Controls;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.HelpClasses.Validators
{
    public class UnitUinValidator: ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            uint newUin;

            if (uint.TryParse((string)value, out newUin))
            {
                return new ValidationResult(true, null);
            }
            else
            {
                return new ValidationResult(false, String.Format(PropertyEditorRes.UnitUinIsInvalid, 0u, uint.MaxValue));
            }
        }
    }
}
