using System;
using System.Windows.Input;
using EvveTra.Windows.Core.Commands;

namespace EvveTra.Studio.ViewModels.ModifyStatusAnimationSettingsWindow
{
    /// <summary>
    /// Edits a copy of a signal's status animation settings; Save hands the copy to the signal,
    /// Cancel drops it.
    /// </summary>
    public class ModifyStatusAnimationSettingsWindowViewModel : ViewModelBase
    {
        private readonly SignalInfoViewModel _signalInfo;
        private bool _hasValidationError;

        public ModifyStatusAnimationSettingsWindowViewModel(SignalInfoViewModel signalInfo)
        {
            _signalInfo = signalInfo;
            // Edits go to a clone and reach the signal only on Save. The cast requires Clone to
            // return this settings type.
            AnimationSettings = (SignalStatusAnimationSettingsViewModel)signalInfo.AnimationSettings.Clone();
            // Save stays disabled while the view reports a validation error.
            SaveCommand = new RelayCommand(Save, () => !HasValidationError);
            // Cancel only asks to close. The clone is dropped, and the signal keeps its old
            // settings.
            CancelCommand = new RelayCommand(() => CloseWindowRequested?.Invoke());
        }

        public SignalStatusAnimationSettingsViewModel AnimationSettings { get; }

        public bool HasValidationError
        {
            get { return _hasValidationError; }
            set
            {
                // Unchanged values raise no PropertyChanged.
                if (_hasValidationError == value)
                {
                    return;
                }

                _hasValidationError = value;
                RaisePropertyChanged(() => HasValidationError);
            }
        }

        public ICommand SaveCommand { get; }

        public ICommand CancelCommand { get; }

        public event Action CloseWindowRequested;

        private void Save()
        {
            // The signal gets this instance itself, not a further copy.
            _signalInfo.AnimationSettings = AnimationSettings;
            CloseWindowRequested?.Invoke();
        }
    }
}
