/*
 * Shows a FirmwareCheckResult by binding the window to itself, and opens the dialog's hyperlink
 * through the shell.
 */
using System.Diagnostics;
using System.Windows;
using EvveTra.Studio.Queries;

namespace EvveTra.Studio.Dialogs
{
    public partial class FirmwareUpdateInfoDialog
    {
        public FirmwareCheckResult FirmwareCheckResult { get; set; }

        public FirmwareUpdateInfoDialog(FirmwareCheckResult result)
        {
            // DataContext and the property are assigned before InitializeComponent, so the
            // bindings resolve against them when the XAML loads.
            DataContext = this;
            FirmwareCheckResult = result;
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            Link.RequestNavigate += (sender, e)  =>
            {
                // UseShellExecute is needed for a URL to open in the default browser rather than
                // be started as an executable.
                Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
            };
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
