/*
 * Backs a dialog that takes a communication interface online. The connect command stays disabled
 * until the shared communicator has a selected interface. Both commands set DialogResult and then
 * raise CloseRequested so the dialog host can close the window.
 */
using EvveTra.Windows.Core.Commands;
using EvveTra.Windows.Core.DialogService;

namespace EvveTra.Studio.ViewModels
{
    public class ConnectInterfaceViewModel : IDialogViewModel
    {
        #region Constructors

        public ConnectInterfaceViewModel(CommunicatorViewModel communicator)
        {
            this.Communicator = communicator;
            SetUpCommands();
        }

        #endregion

        #region Properties

        public string Title { get; set; } = "Connect Interface";

        public RelayCommand ConnectCommand { get; private set; }

        public RelayCommand CancelCommand { get; private set; }

        public CommunicatorViewModel Communicator { get; private set; }

        public bool? DialogResult { get; set; }

        #endregion

        #region Events

        public event DialogCloseRequested CloseRequested;

        #endregion

        #region Commands

        private void SetUpCommands()
        {
            // CanExecute reads Communicator.SelectedInterface each time it is queried, so the
            // command enables as soon as an interface is selected.
            ConnectCommand = new RelayCommand(
                    Connect,
                    () => Communicator.SelectedInterface != null
                );

            CancelCommand = new RelayCommand(Cancel);
        }

        private void Connect()
        {
            // GoOnline runs before the result is set, so if it throws, the dialog stays open with
            // DialogResult unset.
            Communicator.GoOnline();

            DialogResult = true;
            CloseRequested?.Invoke(this);
        }

        private void Cancel()
        {
            DialogResult = false;
            CloseRequested?.Invoke(this);
        }

        #endregion
    }
}
