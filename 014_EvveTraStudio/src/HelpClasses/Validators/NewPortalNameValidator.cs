/*
 * Validates a new portal name: it must be a non-empty string and must not match, after trimming,
 * the name of any portal in the project. Setting Portal stores its name as OldPortalName and
 * attaches a PropertyObserver that rewrites OldPortalName whenever the portal's Name changes.
 * Typing the portal's current name back is therefore accepted.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows.Controls;
using EvveTra.Windows.Core;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.HelpClasses.Validators
{
    public class NewPortalNameValidator: ValidationRule
    {
        private PortalInfoViewModel _portal = null;

        public ProjectViewModel Project { get; set; }
        public string OldPortalName { get; private set; }

        public PropertyObserver<PortalInfoViewModel> PortalObserver { get; private set; }
        public PortalInfoViewModel Portal
        {
            get { return _portal; }
            set
            {
                _portal = value;

                if (_portal != null)
                {
                    OldPortalName = _portal.Name;
                }

                PortalObserver = new PropertyObserver<PortalInfoViewModel>(_portal)
                    .RegisterHandler(p => p.Name, p => { OldPortalName = p.Name; });
            }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A non-string value fails with the format error, while an empty string fails with the
            // separate empty-value error.
            string newPortalName = value as string;
            if (newPortalName == null)
            {
                return new ValidationResult(false, CommonRes.InputStringNotInCorrectFormatErrorMessage);
            }

            if (String.IsNullOrEmpty(newPortalName))
            {
                return new ValidationResult(false, CommonRes.EmptyValuesNotAllowedErrorMessage);
            }

            if (!String.IsNullOrEmpty(OldPortalName) && OldPortalName.Trim() == newPortalName.Trim())
            {
                return new ValidationResult(true, null);
            }

            // "The value of the object bound in ValidationRule.ValidateModel is null."
            var p = Project;
            // With no Project bound, the main window view model's current project is used. If that
            // is null too, the duplicate check is skipped and the name passes.
            if (p == null)
            {
                p = MainWindowViewModel.CurrentProject;
            }

            if (p != null && p.Portals.Any(p1 => p1.Name.Trim() == newPortalName.Trim()))
            {
                return new ValidationResult(false, CreateNewPortalWindowRes.NewPortalNameAlreadyUsedErrorText);
            }

            return new ValidationResult(true, null);
        }
    }
}
