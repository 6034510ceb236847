/*
 * Hosts the unit id dialog inside the dialog service as an IDialogControl: a
 * SetUnitIdWindowViewModel is initialized whenever it becomes the data context, and the one
 * present when the control unloads is disposed.
 */
using System.Windows;
using EvveTra.Studio.ViewModels.SetUnitIdWindow;
using EvveTra.Studio.Features;
using EvveTra.Windows.Core.DialogService;

namespace EvveTra.Studio.Dialogs
{
	/// <summary>
	/// Interaction logic for SetUnitIdWindow.xaml
	/// </summary>
	public partial class SetUnitIdWindow : IDialogControl
	{

		public event DialogControlCloseRequestedDelegate CloseRequested;

		#region Constructor

		public SetUnitIdWindow()
		{
			InitializeComponent();
			DataContextChanged += OnDataContextChanged;
            Unloaded += Control_Unloaded;
		}

        #endregion

        #region EventHandlers

        private void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            (DataContext as SetUnitIdWindowViewModel)?.Dispose();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Data contexts of any other type are ignored, so they are neither initialized here
            // nor disposed on unload.
            if(e.NewValue is SetUnitIdWindowViewModel viewModel)
                viewModel.Initialize();
        }
        #endregion
    }
}
