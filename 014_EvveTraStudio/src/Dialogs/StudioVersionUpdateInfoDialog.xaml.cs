/*
 * Shows information about a new studio version together with a link. The dialog is owned by the
 * main window, clicking the link opens its URI through the shell, and the button closes the
 * dialog.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace EvveTra.Studio.Dialogs
{
    /// <summary>
    ///     Interaction logic for StudioVersionUpdateInfoDialog.xaml
    /// </summary>
    public partial class StudioVersionUpdateInfoDialog : Window
    {
        #region Constructor

        public StudioVersionUpdateInfoDialog(string versionLink)
        {
            // VersionLink raises no change notification, so it is assigned before
            // InitializeComponent so that any binding to it reads the final value.
            DataContext = this;
            VersionLink = versionLink;

            InitializeComponent();

            Owner = Application.Current.MainWindow;

            // UseShellExecute lets the system's default handler open the URI; without it, .NET
            // Core would try to start the URI as an executable.
            Link.RequestNavigate += 
                (sender, e) =>
                    Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
        }

        #endregion

        #region Properties

        public string VersionLink { get; set; }

        #endregion

        #region Event Handlers

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion
    }
}
