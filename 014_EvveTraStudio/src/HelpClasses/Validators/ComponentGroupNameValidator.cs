/*
 * Checks that a component group name typed into a WPF binding is not already taken by another
 * group of the bound Firmware. The ComponentGroup setter records the group's current name, so
 * keeping that name counts as no change and passes. Names are compared after trimming, so " Main "
 * and "Main" clash.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows.Controls;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.HelpClasses.Validators
{
    public class ComponentGroupNameValidator: ValidationRule
    {
        private string originalName;
        private ComponentInfoGroupViewModel componentGroup;
        /// <summary>
        /// Firmware must be set before a changed name is checked, since every other name is looked
        /// up in Firmware.ComponentGroups.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var componentGroupName = (string)value;

            if (!string.IsNullOrEmpty(originalName) && originalName.Trim() == componentGroupName.Trim())
            {
                // No change
                return new ValidationResult(true, null);
            }

            if (Firmware.ComponentGroups.Any(cg => cg.Name.Trim() == componentGroupName.Trim()))
            {
                return new ValidationResult(false, ComponentGroupEditorWindowRes.ComponentGroupNameAlreadyExistsError);
            }

            return new ValidationResult(true, null);
        }

        public FirmwareViewModel Firmware { get; set; }
        public ComponentInfoGroupViewModel ComponentGroup
        {
            get { return componentGroup; }
            set
            {
                componentGroup = value;

                if (componentGroup != null)
                {
                    originalName = componentGroup.Name;
                }
            }
        }
    }
}
