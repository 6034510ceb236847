/*
 * Dialog-service control for installing firmware. When a FirmwareInstallerViewModel becomes the
 * DataContext, the control awaits its asynchronous Initialize. Close raises CloseRequested so the
 * hosting dialog can shut. After loading, the control keeps the first column of the
 * available-firmwares grid filling whatever width is left. That width is the container's width
 * minus the vertical scrollbar and the second column. It is recomputed on every size change of the
 * grid.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using EvveTra.Studio.ViewModels;
using EvveTra.Windows.Core.DialogService;

namespace EvveTra.Studio.Dialogs
{
    using Math = System.Math;
    /// <summary>
    /// Interaction logic for FirmwareInstaller.xaml
    /// </summary>
    public partial class FirmwareInstaller : IDialogControl
    {
        #region Events

        public event DialogControlCloseRequestedDelegate CloseRequested;

        #endregion

        #region Constructor

        public FirmwareInstaller()
        {
            InitializeComponent();
            DataContextChanged += OnDataContectChanged;
            Loaded += OnLoaded;
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// The current DataContext is type-checked, so only a FirmwareInstallerViewModel starts
        /// initialization.
        /// </summary>
        private async void OnDataContectChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is FirmwareInstallerViewModel gridInitializeModel)
                await gridInitializeModel.Initialize();
        }

        /// <inheritdoc />
        public void Close() => CloseRequested?.Invoke();

        /// <summary>
        /// Sets the column width once directly, because the SizeChanged handler is only attached
        /// after the control has loaded.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateAvailableFirmwareGidColumnWidths();
            
            var grid = (Grid)FindName("AvailableFirmwaresGrid");
            grid.SizeChanged += this.AvailableFirmwaresGrid_SizeChanged;
        }

        private void AvailableFirmwaresGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateAvailableFirmwareGidColumnWidths();
        }
        #endregion

        #region Methods
        private void UpdateAvailableFirmwareGidColumnWidths()
        {
            var gridContainer = (Grid)FindName("AvailableFirmwaresGridContainer");
            // Subtracts the system scrollbar width so the columns still fit when a vertical
            // scrollbar appears.
            var totalWidth = gridContainer.ActualWidth - SystemParameters.VerticalScrollBarWidth;

            var grid = (Grid)FindName("AvailableFirmwaresGrid");
            // For example, a 600 px container, a 17 px scrollbar and a 150 px second column give a
            // first column of 600 − 17 − 150 = 433. If the result is negative, Math.Max clamps it
            // to zero.
            grid.ColumnDefinitions[0].Width = new GridLength(Math.Max(totalWidth - grid.ColumnDefinitions[1].Width.Value, 0));
        }
        #endregion
    }
}
