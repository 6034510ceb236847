using System.Windows;
using System.Windows.Controls;
using EvveTra.Studio.ViewModels;
using EvveTra.Windows.Core.DialogService;

namespace EvveTra.Studio.Dialogs
{
    /// <summary>
    /// The concurrency-conflict dialog (ConcurrencyConflictResolverDialogViewModel): keep the
    /// local or the cloud copy of a cloud project, or save the local one elsewhere.
    /// </summary>
    public partial class ConcurrencyConflictResolverDialog : UserControl, IDialogControl
    {
        public ConcurrencyConflictResolverDialog()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        public event DialogControlCloseRequestedDelegate CloseRequested;

        /// <summary>
        /// The cloud side (node, who changed it) is fetched once the dialog shows its model.
        /// </summary>
        private async void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is ConcurrencyConflictResolverDialogViewModel viewModel && viewModel.HasInternet)
            {
                await viewModel.Initialize();
            }
        }
    }
}
