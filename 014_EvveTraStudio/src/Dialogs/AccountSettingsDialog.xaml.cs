using System.Windows;
using System.Windows.Controls;
using EvveTra.Studio.ViewModels;
using EvveTra.Windows.Core.DialogService;

namespace EvveTra.Studio.Dialogs
{
    /// <summary>
    /// The account dialog (AccountSettingsViewModel): sign in and out, licence state.
    /// </summary>
    public partial class AccountSettingsDialog : UserControl, IDialogControl
    {
        public AccountSettingsDialog()
        {
            InitializeComponent();
        }

        public event DialogControlCloseRequestedDelegate CloseRequested;

        /// <summary>
        /// A PasswordBox cannot be bound; its text is handed to the sign-in view model here.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is AccountSettingsViewModel viewModel)
            {
                viewModel.AuthorizeUserViewModel.Password = PasswordBox.Password;
            }
        }
    }
}
