/*
 * Hosts the firmware upgrade dialog inside the dialog service as an IDialogControl. The view model
 * is read from the data context, initialized when it is assigned and disposed on unload. On load,
 * the control hooks the Closing event of its window. While an upgrade is in progress, the user
 * must confirm before the window closes, and a confirmed close aborts the upgrade and raises
 * CloseRequested. Double-clicking a unit in the list toggles whether it is marked for upgrade.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Studio.Features;
using EvveTra.Windows.Core.DialogService;
using EvveTra.Wpf.Controls.Dialogs.WpfMessageBox;

namespace EvveTra.Studio.Dialogs
{
	/// <summary>
	/// Interaction logic for UpgradeFirmwareDialog.xaml
	/// </summary>
	public partial class UpgradeFirmwareDialog : IDialogControl
	{
        #region Events

        public event DialogControlCloseRequestedDelegate CloseRequested;
        #endregion Events

        #region Properties

        /// <summary>
        /// Evaluates to null when the data context is not an UpgradeFirmwareDialogViewModel, which
        /// is why Dispose is called with a null check.
        /// </summary>
        public UpgradeFirmwareDialogViewModel ViewModel => DataContext as UpgradeFirmwareDialogViewModel;
        #endregion

        #region Constructor

        public UpgradeFirmwareDialog()
		{
			InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            Loaded += Control_Loaded;
            Unloaded += Control_Unloaded;
        }
        #endregion
        #region EventHandlers

        /// <summary>
        /// The dialog service hosts this control in a window of its own: closing that window is
        /// confirmed here while an upgrade runs.
        /// </summary>
        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            // GetWindow returns null while the control is not inside a window; no close guard is
            // installed in that case.
            var window = Window.GetWindow(this);
            if (window != null)
            {
                // Removing the handler before adding it keeps a single subscription if Loaded
                // fires again, so the confirmation appears only once per close.
                window.Closing -= Window_Closing;
                window.Closing += Window_Closing;
            }
        }

        private void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.Dispose();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(e.NewValue is UpgradeFirmwareDialogViewModel viewModel)
                viewModel.Initialize();
        }

        private void UnitListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ToggleUnitMarkedForUpgrade(sender);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // When no upgrade is running, the close proceeds without a prompt.
            if (!ViewModel.UpgradeInProgress)
                return;
            
            var result = WpfMessageBox.Show(
                    resourceString: string.Format(UpgradeFirmwareDialogRes.ConfirmCloseDialogText, System.Environment.NewLine),
                    caption: UpgradeFirmwareDialogRes.ConfirmCloseDialogTitle,
                    button: WpfMessageBoxButton.YesNo,
                    icon: WpfMessageBoxImage.Question,
                    defaultResult: WpfMessageBoxResult.No);

            // Any answer other than Yes cancels the close, and the upgrade keeps running.
            if (result != WpfMessageBoxResult.Yes)
            {
                e.Cancel = true;
                return;
            }

            // The abort is requested before CloseRequested is raised, so the host closes the
            // dialog only after the upgrade has been told to stop.
            ViewModel.AbortUpgrade();
            this.Close();
        }

        /// <summary>
        /// Raises CloseRequested so the hosting dialog service can close the control; if no handler
        /// is attached, nothing happens.
        /// </summary>
        public void Close()
        {
            CloseRequested?.Invoke();
        }

        #endregion
        #region Private methods
        private static void ToggleUnitMarkedForUpgrade(object sender)
        {
            // The sender must be a ListBox for the cast to succeed; the double-click is ignored
            // when nothing is selected or the selection is not a FirmwareUpgradeableUnitViewModel.
            if (!(((ListBox)sender).SelectedItem is FirmwareUpgradeableUnitViewModel selectedUnitToUpgrade))
            {
                return;
            }

            selectedUnitToUpgrade.IsSelected = !selectedUnitToUpgrade.IsSelected;
        }
        #endregion
    }
}
