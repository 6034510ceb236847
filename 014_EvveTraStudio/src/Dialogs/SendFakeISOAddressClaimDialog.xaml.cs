/*
 * Hosts the dialog for sending an ISO address claim: the window only builds its XAML and binds the
 * given view model as its data context, leaving all behavior to it.
 */
using System.Windows;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.Features;

namespace EvveTra.Studio.Dialogs
{
    /// <summary>
    /// Interaction logic for SendFakeISOAddressClaimDialog.xaml
    /// </summary>
    public partial class SendFakeISOAddressClaimDialog : Window
    {
        #region Constructor

        public SendFakeISOAddressClaimDialog(SendFakeISOAddressClaimDialogViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        #endregion
    }
}
