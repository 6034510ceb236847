/*
 * Validates the text of a set value of a numeric type: it must not be empty and must not equal the
 * text of any entry in Type.SetValues. Setting SetValue records its text as OriginalText, so
 * keeping the current text passes. OriginalText can also be set directly.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows.Controls;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.HelpClasses.Validators
{
    public class SetValueTextValidator: ValidationRule
    {
        private SetValueViewModel setValue;

        public NumericTypeViewModel Type { get; set; }
        public string OriginalText { get; set; }

        public SetValueViewModel SetValue
        {
            get { return setValue; }
            set
            {
                setValue = value;

                if (setValue != null)
                {
                    OriginalText = setValue.Text;
                }
            }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var newText = (string)value;

            if (string.IsNullOrEmpty(newText))
            {
                return new ValidationResult(false, DataTypeEditorRes.SetValueTextCanNotBeEmptyErrorMessage);
            }

            // Unlike the name validators, the comparisons here are exact, with no trimming and
            // case-sensitive, so "On " and "On" count as different texts.
            if (OriginalText == newText)
            {
                // No change
                return new ValidationResult(true, null);
            }

            if (Type.SetValues.Any(sv => sv.Text == newText))
            {
                return new ValidationResult(false, DataTypeEditorRes.SetValueTextAlreadyUsedErrorMessage);
            }

            return new ValidationResult(true, null);
        }
    }
}
