/*
 * Modal window for editing a text box's text. The view model asks for the window to close through
 * CloseRequested, and the window then closes with a true DialogResult. The subscription is removed
 * when the window starts closing.
 */
using System.Windows;
using System.Windows.Controls;
using EvveTra.Studio.ViewModels.EditTextBoxWindow;

namespace EvveTra.Studio.Dialogs
{
    /// <summary>
    /// Interaction logic for EditTextBoxWindow.xaml
    /// </summary>
    public partial class EditTextBoxWindow
    {
        public EditTextBoxWindowViewModel ViewModel { get; private set; }

        public EditTextBoxWindow(EditTextBoxWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            ViewModel = viewModel;
            NewTextBoxTextTextBox.Focus();

            ViewModel.CloseRequested += ViewModel_CloseRequested;

            Closing += EditTextBoxWindow_Closing;
        }

        /// <summary>
        /// Unsubscribing here stops the view model from keeping a reference to the closed window
        /// and calling into it later.
        /// </summary>
        private void EditTextBoxWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ViewModel.CloseRequested -= ViewModel_CloseRequested;
        }

        private void ViewModel_CloseRequested()
        {
            // The result is set before closing, so the ShowDialog caller receives true.
            DialogResult = true;
            this.Close();
        }
    }
}
