/*
 * Edits status animation settings through a bound view model. It closes when the view model asks,
 * reports text-box validation errors through the view model's HasValidationError, and filters
 * typed input so that only digits get through.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.ViewModels.ModifyStatusAnimationSettingsWindow;

namespace EvveTra.Studio.Dialogs
{
    public partial class ModifyStatusAnimationSettingsWindow
    {
        public ModifyStatusAnimationSettingsWindow(ModifyStatusAnimationSettingsWindowViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;
            ViewModel = viewModel;

            viewModel.CloseWindowRequested += viewModel_CloseWindowRequested;
        }


        void viewModel_CloseWindowRequested()
        {
            Close();
        }

        private void TextBox_Error(object sender, ValidationErrorEventArgs e)
        {
            // The helper receives one action that sets HasValidationError and one that clears it,
            // so the view model can track whether any field is invalid.
            ExtensionMethods.HandleValidationError(sender as Control, e, () =>
                ViewModel.HasValidationError = true, () =>
                ViewModel.HasValidationError = false);
        }

        public ModifyStatusAnimationSettingsWindowViewModel ViewModel { get; private set; }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any non-digit, and setting Handled drops that input: typing "7"
            // goes through, while "a" or "-" is rejected.
            var regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
