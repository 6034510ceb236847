/*
 * Requires the bound value to be a non-empty string. A non-string value fails with the format
 * error and "" fails with the empty-value error.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.HelpClasses.Validators
{
    public class TextBoxTextValidator: ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string textBoxText = value as string;
            if (textBoxText == null)
            {
                return new ValidationResult(false, CommonRes.InputStringNotInCorrectFormatErrorMessage);
            }

            // Whitespace is not trimmed, so " " passes.
            if (String.IsNullOrEmpty(textBoxText))
            {
                return new ValidationResult(false, CommonRes.EmptyValuesNotAllowedErrorMessage);
            }

            return new ValidationResult(true, null);
        }
    }
}
