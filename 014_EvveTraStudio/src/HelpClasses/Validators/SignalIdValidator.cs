using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.HelpClasses.Validators
{
    /// <summary>
    /// Rejects a signal id that does not parse or that another input or output signal of the
    /// component uses.
    /// </summary>
    public class SignalIdValidator : ValidationRule
    {
        public ComponentInfoViewModel Component { get; set; }

        public SignalInfoViewModel Signal { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (!int.TryParse((value ?? string.Empty).ToString(), out var id))
                return new ValidationResult(false, CommonRes.InputStringNotInCorrectFormatErrorMessage);

            if (Component != null && Component.Signals.Any(s => s != Signal && s.Id == id))
                return new ValidationResult(false, ComponentEditorRes.SignalIdAlreadyUsedErrorMesage);

            return ValidationResult.ValidResult;
        }
    }
}
