/*
 * Validates a unit id entered as text. It must parse as a byte, so 0 to 255, and must not be used
 * by another unit of the unit's project. Setting Unit records its id as OriginalId, and
 * re-entering that id passes without the duplicate search.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows.Controls;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.HelpClasses.Validators
{
    public class UnitIdValidator: ValidationRule
    {
        private UnitViewModel unit;

        /// <summary>
        /// Stays 0 until Unit is set to a non-null unit.
        /// </summary>
        public byte OriginalId { get; private set; }

        public UnitViewModel Unit
        {
            get { return unit; }
            set
            {
                unit = value;

                if (unit != null)
                {
                    OriginalId = unit.Id;
                }
            }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            byte newId;

            if (byte.TryParse((string)value, out newId))
            {
                // Nothing to do if we have
                // the same address that the unit already uses.
                // It should not count as duplication.
                if (OriginalId == newId)
                {
                    return new ValidationResult(true, null);
                }

                // Try find the unit with the new id
                var q = Unit.Project.Units.SingleOrDefault(u => u.Id == newId);
                // A unit found with the new id is named in the error message. Unit must be set
                // here, since its Project supplies the list searched.
                if (q != null)
                {
                    return new ValidationResult(false,
                        String.Format(PropertyEditorRes.UnitIdAlreadyUsedErrorMessage, q.Name));
                }

                return new ValidationResult(true, null);
            }
            else
            {
                return new ValidationResult(false, CommonRes.InputStringNotInCorrectFormatErrorMessage);
            }
        }
    }
}
