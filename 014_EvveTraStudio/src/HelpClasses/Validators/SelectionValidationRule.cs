/*
 * Fails when nothing is selected or when the value is a ComboBoxItem itself rather than a bound
 * data item, with a fixed English message.
 */
using System.Windows.Controls;

namespace EvveTra.Studio.HelpClasses.Validators
{
    public class SelectionValidationRule: ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            if (value == null || value is ComboBoxItem)
            {
                return new ValidationResult(false, "Please select one");
            }

            return new ValidationResult(true, null);
        }
    }
}
