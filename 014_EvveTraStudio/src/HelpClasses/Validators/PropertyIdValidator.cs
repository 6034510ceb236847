using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.HelpClasses.Validators
{
    /// <summary>
    /// Rejects a property id that does not parse or that another property of the component uses.
    /// </summary>
    public class PropertyIdValidator : ValidationRule
    {
        public ComponentInfoViewModel Component { get; set; }

        public PropertyInfoViewModel Property { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Null counts as empty text and fails. Negative numbers and values above uint.MaxValue
            // fail too.
            if (!uint.TryParse((value ?? string.Empty).ToString(), out var id))
                return new ValidationResult(false, CommonRes.InputStringNotInCorrectFormatErrorMessage);

            // Properties are compared by reference, so the edited property never clashes with
            // itself. Without a Component only the format is checked.
            if (Component != null && Component.Properties.Any(p => p != Property && p.Id == id))
                return new ValidationResult(false, ComponentEditorRes.PropertyIdAlreadyUsedErrorMessage);

            return ValidationResult.ValidResult;
        }
    }
}
