using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.ViewModels.SelectOrCreateSignalWindow;

namespace EvveTra.Studio.Dialogs
{
    public partial class SelectOrCreateSignalWindow
    {
        /// <summary>
        /// Create a new <see cref="SelectOrCreateSignalWindow" />.
        /// 	Set the DataContext to an instance of <see cref="SelectOrCreateSignalWindowViewModel" />.
        /// 	Request the window to close when the view model requests it.
        /// </summary>
        /// <param name="viewModel"></param>
        public SelectOrCreateSignalWindow(SelectOrCreateSignalWindowViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;
            // The validator checks the new name against the portal's signals.
            NewSignalNameValidator.Portal = viewModel.Portal;

            viewModel.CloseWindowRequested += viewModel_CloseWindowRequested;
        }

        void viewModel_CloseWindowRequested()
        {
            // Setting DialogResult on a window opened with ShowDialog closes it and makes
            // ShowDialog return true.
            DialogResult = true;
        }

        /// <summary>
        /// The OK button stays disabled while the new signal name has a validation error and is
        /// enabled again once the error clears.
        /// </summary>
        private void NewSignalNameTextBox_Error(object sender, System.Windows.Controls.ValidationErrorEventArgs e)
        {
            ExtensionMethods.HandleValidationError(sender as System.Windows.Controls.Control, e, () =>
               OKButton.IsEnabled = false, () =>
               OKButton.IsEnabled = true);
        }
    }
}
