/*
 * Shows the unset-master dialog's loading state as one text, CurrentProcess, which is set to the
 * unit-information loading message on construction. The setter raises PropertyChanged only when
 * the text actually changes.
 */
namespace EvveTra.Studio.ViewModels.UnsetMaster
{
    using Resources;

    public class LoadingUnitIdUnitViewModel : ViewModelBase
    {
        private string _currentProcess;

        public string CurrentProcess
        {
            get => _currentProcess;

            set
            {
                if (_currentProcess == value)
                    return;

                _currentProcess = value;
                RaisePropertyChanged(() => CurrentProcess);
            }
        }


        public LoadingUnitIdUnitViewModel()
        {
            CurrentProcess = MessageTypesRes.LoadingUnitInformation;
        }
    }
}
