/*
 * Checks a visibility expression for one property of Component. Null or empty input is valid.
 * Otherwise the expression must pass ComponentEvaluateExpressionHelper as a bool expression and
 * must not refer to the property's own id. Any exception raised along the way becomes the error
 * message shown.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using EvveTra.Studio.Core.Extensions;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.HelpClasses.Validators
{
    public class SetVisibilityExpressionValidationRule : ValidationRule
    {
        public ComponentInfoViewModel Component { get; set; }

        public uint PropertyId { get; set; }
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            var v = (value ?? string.Empty).ToString();

            if (v.IsNullOrEmpty())
                return ValidationResult.ValidResult;

            try
            {
                ComponentEvaluateExpressionHelper.ValidateExpressionAndEvaluateDefaultValue<bool>(v, Component);

                // on the expression it should not use the same field itself (IsMyOwnReferenced<->true)
                var refChecker = new Regex(string.Format(@"prop{0}[\s<>!=]", PropertyId));
                // With PropertyId 5 the pattern matches "prop5 == 1" or "prop5!=0" but not "prop51
                // ==", since the id must be followed by whitespace or a comparison character.
                if (refChecker.IsMatch(v))
                {
                    throw new ArgumentException("The expression can not contain references to itself.");
                }

                return ValidationResult.ValidResult;
            }
            catch (Exception ex)
            {
                return new ValidationResult(false, ex.Message);
            }
        }
    }
}
