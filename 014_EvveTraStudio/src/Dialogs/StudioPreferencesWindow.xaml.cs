/*
 * Shows the studio preferences and acts as the UI side of requests raised by its view model. The
 * view model asks for a folder through an event whose handler returns the chosen path, asks for
 * warnings to be shown, and asks the window to close, passing whether settings changed. The
 * constructor subscribes these handlers and then sets the data context. On a close with changes,
 * the user can save, discard or cancel. Validation errors on text boxes are reported in a message
 * box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.Properties;
using EvveTra.Studio.ViewModels.StudioPreferencesWindow;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Wpf.Controls.Dialogs.WpfMessageBox;
using System.Windows.Forms;

namespace EvveTra.Studio.Dialogs
{
    /// <summary>
    /// Interaction logic for StudioPreferencesWindow.xaml
    /// </summary>
    public partial class StudioPreferencesWindow : System.Windows.Window
    {
        #region Constructor

        public StudioPreferencesWindow(StudioPreferencesWindowViewModel viewModel)
        {
            this.InitializeComponent();
            viewModel.OpenFolderBrowserCalled += new OpenFolderBrowserCommandCalledEventHandler(this.OpenFolderBrowser);
            viewModel.CantUseSettingUntilSet += new CantUseSettingUntilEventHandler(this.ShowCantUseSettingUntilWarning);
            viewModel.CloseWindowCalled += new Action<bool>(this.CloseWindow);
            this.ViewModel = viewModel;
            this.DataContext = this.ViewModel;
        }
        #endregion

        #region Properties

        public StudioPreferencesWindowViewModel ViewModel { get; private set; }

        #endregion

        #region MouseHandlers

        private void TextBox_Error(object sender, ValidationErrorEventArgs e)
        {
            // Only newly added errors are reported; the removal raised when the input becomes
            // valid again is ignored, so each new error shows one box.
            if (e.Action == ValidationErrorEventAction.Added)
            {
                WpfMessageBox.Show(
                    e.Error.ErrorContent.ToString(),
                    CommonRes.Error,
                    WpfMessageBoxButton.OK,
                    WpfMessageBoxImage.Error);
            }
        }

        #endregion

        #region EventHandler

        private string OpenFolderBrowser(object sender, OpenFolderBrowserEventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.Description = StudioPreferencesWindowRes.FolderDialogDescription;
            // The dialog's result is not checked; the returned path is whatever SelectedPath holds
            // afterwards, which stays empty for this new dialog when nothing was chosen.
            folderBrowserDialog.ShowDialog();
            string path = string.Empty;
            path = folderBrowserDialog.SelectedPath;
            return path;
        }

        private void ShowCantUseSettingUntilWarning(object sender, CantUseSettingEventArgs e)
        {
            WpfMessageBox.Show(
                    e.WarningMessage,
                    CommonRes.Warnings,
                    WpfMessageBoxButton.OK,
                    WpfMessageBoxImage.Warning);
        }

        private void CloseWindow(bool settingsChanged)
        {
            if (settingsChanged)
            {
                var result = WpfMessageBox.Show(
                    resourceString: StudioPreferencesWindowRes.UnsavedChangesWarning,
                    caption: CommonRes.Warnings,
                    button: WpfMessageBoxButton.YesNoCancel,
                    icon: WpfMessageBoxImage.Warning);

                // Cancel keeps the window open, Yes saves and then closes, and No matches no case
                // and falls through to closing without saving.
                switch (result)
                {
                    case WpfMessageBoxResult.Cancel:
                        {
                            return;
                        }

                    case WpfMessageBoxResult.Yes:
                        {
                            this.ViewModel.SavePreferences();
                            break;
                        }
                }
            }

            this.Close();
        }

        #endregion
    }
}
