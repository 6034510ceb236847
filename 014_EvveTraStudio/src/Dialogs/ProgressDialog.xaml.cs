/*
 * A progress window that the user cannot close; it closes only when a HideProgressDialogMessage
 * arrives.
 */
using System.ComponentModel;
using EvveTra.Studio.Features.ProgressDialog;
using EvveTra.Studio.Infrastructure;

namespace EvveTra.Studio.Dialogs
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : InfrastructureWindow
    {
        public ProgressDialog()
        {
            // The flag is set before anything else, so every close attempt is cancelled until the
            // message arrives.
            _preventClosing = true;
            InitializeComponent();
            CloseWindowWhenRequested();
            Closing += OnClosing;
        }

        void CloseWindowWhenRequested()
        {
            RegisterMessage<HideProgressDialogMessage>(_ =>
            {
                // The flag must be cleared before Close, or OnClosing would cancel this close as
                // well.
                _preventClosing = false;
                Close();
            });
        }

        private bool _preventClosing;

        void OnClosing(object sender, CancelEventArgs args)
        {
            if (_preventClosing)
            {
                args.Cancel = true;
            }
        }
    }
}
