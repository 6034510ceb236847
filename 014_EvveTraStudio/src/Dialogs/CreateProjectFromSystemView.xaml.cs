/*
 * Hosts the create-project-from-system view inside the dialog service as an IDialogControl. It
 * ties the view model's lifetime to the control: Initialize runs when a
 * CreateProjectFromSystemViewModel becomes the DataContext, and Dispose runs on unload.
 */
using EvveTra.Studio.ViewModels;
using System.Windows;
using System.Windows.Controls;
using EvveTra.Windows.Core.DialogService;

namespace EvveTra.Studio.Dialogs
{
    /// <summary>
    /// Interaction logic for CreateProjectFromSystemView.xaml
    /// </summary>
    public partial class CreateProjectFromSystemView: IDialogControl
    {
        #region Events

        public event DialogControlCloseRequestedDelegate CloseRequested;

        #endregion

        #region Constructor

        public CreateProjectFromSystemView()
        {
            InitializeComponent();
            // The handler is subscribed in the constructor, so it sees the first DataContext
            // assignment.
            DataContextChanged += OnDataContextChanged;
            Unloaded += Control_Unloaded;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Disposes whichever view model is the DataContext at unload time. Nothing happens if the
        /// DataContext is null or of another type.
        /// </summary>
        private void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            (this.DataContext as CreateProjectFromSystemViewModel)?.Dispose();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Other DataContext types are ignored. Each newly assigned view model of this type
            // gets its own Initialize call.
            if (e.NewValue is CreateProjectFromSystemViewModel viewModel)
            {
                viewModel.Initialize();
            }
        }

        #endregion
    }
}
