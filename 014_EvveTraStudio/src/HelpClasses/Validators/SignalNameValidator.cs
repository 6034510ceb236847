/*
 * Validates a signal name for a portal. Empty names fail, and the signal's current name is
 * accepted. Any other name fails if a signal in Portal.Signals has the same name after trimming.
 * Setting Signal records its name as OldSignalName and registers a PropertyObserver handler that
 * copies the new name into OldSignalName when the signal is renamed.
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
    public class SignalNameValidator: ValidationRule
    {
        private SignalInfoViewModel _signal = null;

        public PortalInfoViewModel Portal { get; set; }
        public string OldSignalName { get; private set; }

        public SignalInfoViewModel Signal
        {
            get { return _signal; }
            set
            {
                _signal = value;

                if (_signal != null)
                {
                    OldSignalName = _signal.Name;
                    // No observer is created for a null signal, and OldSignalName then keeps its
                    // previous value.
                    PropertyObserver<SignalInfoViewModel> sip = new PropertyObserver<SignalInfoViewModel>(_signal)
                    .RegisterHandler(s => s.Name, s => { OldSignalName = s.Name; });

                }
            }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string signalName = (string)value;

            if (String.IsNullOrEmpty(signalName))
            {
                return new ValidationResult(false, CommonRes.EmptyValuesNotAllowedErrorMessage);
            }

            if (!String.IsNullOrEmpty(OldSignalName) && OldSignalName.Trim() == signalName.Trim())
            {
                return new ValidationResult(true, null);
            }


            // Portal must be set by the time a changed name reaches this check.
            if (Portal.Signals.Any(s => s.Name.Trim() == signalName.Trim()))
            {
                return new ValidationResult(false, SelectOrCreateSignalWindowRes.SpecifiedSignalNameAlreadyUsedErrorMessage);
            }

            return new ValidationResult(true, null);
        }
    }
}
