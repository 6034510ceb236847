/*
 * Accepts any value whose text parses as an int from 0 up to the MaxStudioEvveTraAddress setting,
 * inclusive. With a maximum of 100, "100" passes, while "101", "-1" or "abc" fail.
 */
using System.Globalization;
using System.Windows.Controls;
using EvveTra.Studio.Properties;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.HelpClasses.Validators
{
    public class StudioEvveTraAddressValidator: ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var maxAdd = Settings.Default.MaxStudioEvveTraAddress;

            // Null, unparsable and out-of-range input all share one error message, formatted with
            // the maximum.
            if (value == null || !int.TryParse(value.ToString(), out var enteredAddress) || enteredAddress < 0 || enteredAddress > maxAdd)
            {
                return new ValidationResult(false, string.Format(StudioPreferencesWindowRes.StudioAddressOutOfBoundError, maxAdd));
            }

            return new ValidationResult(true, null);
        }
    }
}
