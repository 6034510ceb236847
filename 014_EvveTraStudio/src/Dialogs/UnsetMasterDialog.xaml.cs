/*
 * Hosts the unset-master dialog inside the dialog service as an IDialogControl: an
 * UnsetMasterDialogViewModel is initialized when it becomes the data context, and the one current
 * when the control unloads is disposed.
 */
using System.Windows;
using EvveTra.Studio.ViewModels.UnsetMaster;
using EvveTra.Studio.Features;
using EvveTra.Windows.Core.DialogService;

namespace EvveTra.Studio.Dialogs
{
	/// <summary>
	/// Interaction logic for UnsetMasterDialog.xaml
	/// </summary>
	public partial class UnsetMasterDialog : IDialogControl
	{
		#region Constructor

        public event DialogControlCloseRequestedDelegate CloseRequested;

		public UnsetMasterDialog()
		{
			InitializeComponent();
			DataContextChanged += OnDataContextChanged;
            Unloaded += Control_Unloaded;

        }

        #endregion

        #region EventHandlers

        private void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            (DataContext as UnsetMasterDialogViewModel)?.Dispose();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Data contexts of other types are neither initialized here nor disposed on unload.
            if (e.NewValue is UnsetMasterDialogViewModel viewModel)
                viewModel.Initialize();
        }
        #endregion
    }
}
