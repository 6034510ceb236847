/*
 * Lets the user pick a color from a list and applies it to the view model's selected connection by
 * running a connection color command against the project schema. Which button was clicked decides
 * whether the color's hex code is also stored as the default stroke color. The dialog result
 * reports whether a color was applied, and a validation error on the text box disables the set
 * button.
 */
using System.Windows;
using System.Windows.Controls;
using EvveTra.Studio.Commands.Connections;
using EvveTra.Studio.Features;
using EvveTra.Studio.Properties;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.SetColorWindowViewModel;
using EvveTra.Studio.HelpClasses;

namespace EvveTra.Studio.Dialogs
{
    /// <summary>
    /// Interaction logic for SetColorWindow.xaml
    /// </summary>
    public partial class SetColorWindow : Window
    {
        #region Constructor

        public SetColorWindow(SetColorWindowViewModel viewModel, SchemaViewModel projectSchema)
        {
            InitializeComponent();
            DataContext = viewModel;
            this.ViewModel = viewModel;
            this.SchemaViewModel = projectSchema;
        }

        #endregion

        #region Properties

        public SetColorWindowViewModel ViewModel { get; private set; }

        public SchemaViewModel SchemaViewModel { get; }
        #endregion

        #region MouseHandlers

        private void SetColorButton_Click(object sender, RoutedEventArgs e)
        {
            this.SetColor();
        }

        private void SetColorDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            this.SetColor(true);
        }

        /// <summary>
        /// When no ColorSample is selected, nothing changes and the result is false. Setting
        /// DialogResult closes the window when it was opened with ShowDialog.
        /// </summary>
        private void SetColor(bool setDefault = false)
        {
            var selectedColor = ColorList.SelectedItem as ColorSample;
            if (selectedColor != null)
            {
                SetColorConnectionCommand command =
                    new SetColorConnectionCommand(this.ViewModel.SelectedConnection, selectedColor.ColorBrush, this.SchemaViewModel);
                command.Execute();
                // The command runs for both buttons; only the default button also stores the hex
                // code in the settings.
                if (setDefault)
                    Settings.Default.DefaultStrokeColor = selectedColor.HexCode;
                this.DialogResult = true;
                return;
            }
            this.DialogResult = false;
        }

        private void NewPortalNameTextBox_Error(object sender, ValidationErrorEventArgs e)
        {
            Control control = sender as Control;

            control.HandleValidationError(e, 
                () => { SetColorButton.IsEnabled = false; },
                () => { SetColorButton.IsEnabled = true; });
        }
        #endregion
    }
}
