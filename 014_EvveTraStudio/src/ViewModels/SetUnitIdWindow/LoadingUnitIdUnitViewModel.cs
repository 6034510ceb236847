/*
 * Holds one status string for a loading display. It starts with the unit-information loading
 * message and raises a change notification only when the text actually differs.
 */
using EvveTra.Studio.ViewModels.Resources;
using GalaSoft.MvvmLight;

namespace EvveTra.Studio.ViewModels.SetUnitIdWindow
{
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
