/*
 * User control for a dialog that closes only by asking whoever handles CloseRequested.
 */
using EvveTra.Studio.ViewModels;
using EvveTra.Windows.Core.DialogService;
using System.Windows.Controls;

namespace EvveTra.Studio.Dialogs
{
    /// <summary>
    /// Interaction logic for ConnectInterfaceDialog.xaml
    /// </summary>
    public partial class ConnectInterfaceDialog : UserControl, IDialogControl
    {
        /// <summary>
        /// Null when DataContext is unset or is not a ConnectInterfaceViewModel.
        /// </summary>
        public ConnectInterfaceViewModel ViewModel => DataContext as ConnectInterfaceViewModel;

        public ConnectInterfaceDialog()
        {
            InitializeComponent();
        }

        public event DialogControlCloseRequestedDelegate CloseRequested;

        public void Close()
        {
            // Does nothing when no handler is subscribed.
            CloseRequested?.Invoke();
        }
    }
}
