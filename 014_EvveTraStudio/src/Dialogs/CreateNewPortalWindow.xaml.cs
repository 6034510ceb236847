/*
 * Code-behind for a modal dialog that asks for a new portal name: the constructor binds the view
 * model, gives the name validator the schema designer's project, and focuses the name box.
 * Validation errors on the box toggle the create button, and a click closes the dialog with a true
 * result.
 */
using System.Timers;
using System.Windows.Controls;
using EvveTra.Studio.ViewModels.CreateNewPortalWindow;
using EvveTra.Studio.HelpClasses;
using System.Windows;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Dialogs
{
    /// <summary>
    /// Interaction logic for CreateNewPortalWindow.xaml
    /// </summary>
    public partial class CreateNewPortalWindow
    {
        public CreateNewPortalWindowViewModel ViewModel { get; private set; }

        public CreateNewPortalWindow(CreateNewPortalWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            ViewModel = viewModel;
            // The validator gets its project here, before any input is validated, so names are
            // checked against that project.
            NewPortalNameValidator.Project = viewModel.SchemaDesigner.Project;
            NewPortalNameTextBox.Focus();
        }

        private void NewPortalNameTextBox_Error(object sender, ValidationErrorEventArgs e)
        {
            var source = sender as Control;
            // Passes one action that disables the create button and one that enables it;
            // HandleValidationError picks which to run from the event args.
            source.HandleValidationError(e, () => CreateNewPortalButton.IsEnabled = false, () => CreateNewPortalButton.IsEnabled = true);
        }

        private void CreateNewPortalButton_Click(object sender, RoutedEventArgs e)
        {
            // For a window opened with ShowDialog, setting DialogResult closes it, and ShowDialog
            // returns true to the caller.
            DialogResult = true;
        }
    }
}
