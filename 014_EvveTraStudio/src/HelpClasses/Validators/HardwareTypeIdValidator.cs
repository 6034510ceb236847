/*
 * Validates a hardware type id entered as text. It must parse as a uint, must not be the id of
 * another hardware type in HardwareTypeCollectionEditor, and must lie between the editor's minimum
 * and maximum bit numbers, both inclusive. Setting HardwareType captures its id as the original,
 * and re-entering that id is accepted before any other check.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;
using System.Windows.Controls;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.HelpClasses.Validators
{
    public class HardwareTypeIdValidator: ValidationRule
    {
        private HardwareTypeViewModel hardwareType;
        /// <summary>
        /// Nullable, so before HardwareType is set no parsed uint equals it, and the duplicate and
        /// range checks always run.
        /// </summary>
        private uint? originalId;

        public HardwareTypeCollectionEditorViewModel HardwareTypeCollectionEditor { get; set; }
        public IEnumerable<HardwareTypeViewModel> HardwareTypes => HardwareTypeCollectionEditor.HardwareTypes;

        public HardwareTypeViewModel HardwareType
        {
            get { return hardwareType; }
            set
            {
                hardwareType = value;

                if (hardwareType != null)
                {
                    originalId = hardwareType.Id;
                }
            }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            uint newId;

            if (uint.TryParse((string)value, out newId))
            {
                // No change
                if (newId == originalId)
                {
                    return new ValidationResult(true, null);
                }

                // The duplicate check comes before the range check, so an id that is both taken
                // and out of range reports the name of the type that owns it.
                var h = HardwareTypes.FirstOrDefault(ht => ht.Id == newId);
                if (h != null)
                {
                    return new ValidationResult(false, String.Format(UnitTypeEditorRes.HardwareTypeIdAlreadyUsedErrorMessage, h.Name));
                }

                if (newId < HardwareTypeCollectionEditor.MinHardwareTypeBitNumber || newId > HardwareTypeCollectionEditor.MaxHardwareTypeBitNumber)
                {
                    return new ValidationResult(false, string.Format(HardwareTypeEditorRes.HardwareTypeBitNumberOutOfRangeError,
                        HardwareTypeCollectionEditor.MinHardwareTypeBitNumber, HardwareTypeCollectionEditor.MaxHardwareTypeBitNumber));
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
