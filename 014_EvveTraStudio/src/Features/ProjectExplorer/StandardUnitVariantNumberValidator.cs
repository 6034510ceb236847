using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.Features.ProjectExplorer
{
    /// <summary>
    /// Rejects a variant number that does not parse or that another standard unit of the same
    /// unit type has; the number being edited (OriginalVariantNumber) may stay.
    /// </summary>
    public class StandardUnitVariantNumberValidator : ValidationRule
    {
        public IEnumerable<StandardUnitViewModel> ExistingStandardUnits { get; set; }

        public int? OriginalVariantNumber { get; set; }

        public int UnitTypeId { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (!int.TryParse((value ?? string.Empty).ToString(), out var variantNumber))
                return new ValidationResult(false, CommonRes.InputStringNotInCorrectFormatErrorMessage);

            if (variantNumber == OriginalVariantNumber)
                return ValidationResult.ValidResult;

            var existing = ExistingStandardUnits?.FirstOrDefault(su => su.UnitType.Id == UnitTypeId && su.VariantNumber == variantNumber);
            if (existing != null)
                return new ValidationResult(false, ComponentEditorRes.SpecifiedIdAlreadyUsedMessageText + existing.DisplayName);

            return ValidationResult.ValidResult;
        }
    }
}
