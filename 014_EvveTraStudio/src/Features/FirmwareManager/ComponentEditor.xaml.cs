/*
 * Code-behind for a component editor. When a ComponentEditorViewModel arrives as the data context,
 * it wires up the ID validator and an error message box. After that, ID edits trigger a search for
 * another product with the same ID across all firmwares, which bumps the revision past the highest
 * one in use. Validation events toggle the two save buttons, compatibility check boxes pass their
 * component's UniqueId to the view model, and Cancel ends the hosting dialog. Every handler except
 * Cancel reads _viewModel, so it needs the data context to be set first.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Wpf.Controls.Dialogs.WpfMessageBox;
using TextBox = System.Windows.Controls.TextBox;

namespace EvveTra.Studio.Features.FirmwareManager
{
    /// <summary>
    /// Interaction logic for ComponentEditor.xaml
    /// </summary>
    public partial class ComponentEditor : ExtendedUserControl
    {
        private ComponentEditorViewModel _viewModel;

        public ComponentEditor()
        {
            InitializeComponent();
            DataContextChanged += ComponentEditor_DataContextChanged;
        }

        void ComponentEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is ComponentEditorViewModel viewModel)
            {
                // The validator gets the same firmware collection that the duplicate search below
                // walks, plus the component being edited.
                IdValidator.Firmwares = FirmwareManagerViewModel.Firmwares;
                IdValidator.Component = viewModel.CurrentComponent;
                // The handlers use this field. A data context of any other type leaves the
                // previous value in place.
                _viewModel = viewModel;
                // Save and close reports its expression errors through this event.
                viewModel.ValidationErrorOccurred += message => WpfMessageBox.Show(message, ComponentEditorRes.ValidationErrorTitleText);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it and returns false
            // to the caller.
            var window = this.TryFindParent<Window>();
            window.DialogResult = false;
        }

        private void IdTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            // Edits made while the box is disabled are ignored, so the revision and the message
            // stay as they are.
            if (!textBox.IsEnabled)
                return;

            var converter = new Wpf.Controls.ValueConverters.HexadecimalConverter();

            try
            {
                // Text that fails to convert, or that does not convert to a uint, throws and lands
                // in the catch block, which resets the revision to 1 and hides the message. For
                // components that are not products, the conversion is the only effect.
                var newId = (uint)converter.ConvertBack(IdTextBox.Text, typeof(uint), null, CultureInfo.CurrentCulture);

                //Check if ID is already used, if yes then increase revision
                if (_viewModel.CurrentComponent.Type == ComponentType.Product)
                {
                    //Search for component with same ID
                    ComponentInfoViewModel usedSameIdProduct = FirmwareManagerViewModel.Firmwares.
                                                                  SelectMany(f => f.Components).
                                                                  FirstOrDefault(c => (c.Id == newId) && (c != _viewModel.OriginalComponent));

                    // A component already marked IsNewRevision takes the else branch even when its
                    // ID is taken, so its revision goes back to 1.
                    if ((usedSameIdProduct != null) && (!_viewModel.CurrentComponent.IsNewRevision))
                    {

                        //Increase the maximum revision used for the same ID
                        byte biggestExistingRevisionForThisId = Convert.ToByte(FirmwareManagerViewModel.Firmwares.SelectMany(f => f.Components).Where(c => c.Id == newId).Max(c => c.Revision) + 1);
                        _viewModel.CurrentComponent.Revision = biggestExistingRevisionForThisId;

                        IdValidationMessageTextBlock.Text = string.Format(ComponentEditorRes.SpecifiedIdAlreadyUsedMessageText, usedSameIdProduct.DisplayName, biggestExistingRevisionForThisId);
                        IdValidationMessageTextBlock.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        _viewModel.CurrentComponent.Revision = 1;

                        IdValidationMessageTextBlock.Text = string.Empty;
                        IdValidationMessageTextBlock.Visibility = Visibility.Hidden;
                    }
                }
            }
            catch
            {
                _viewModel.CurrentComponent.Revision = 1;

                IdValidationMessageTextBlock.Text = string.Empty;
                IdValidationMessageTextBlock.Visibility = Visibility.Hidden;
            }
        }

        private void IdTextBox_Error(object sender, ValidationErrorEventArgs e)
        {
            // Added disables both save buttons and any other action enables them again, so only
            // the latest event decides their state.
            if (e.Action == ValidationErrorEventAction.Added)
            {
                SaveButton.IsEnabled = false;
                SaveAndCloseButton.IsEnabled = false;
            }
            else
            {
                SaveButton.IsEnabled = true;
                SaveAndCloseButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Does the same toggling as IdTextBox_Error, but takes the action directly instead of
        /// event arguments.
        /// </summary>
        private void ValidationErrorOccurred(ValidationErrorEventAction action)
        {
            bool isError = action == ValidationErrorEventAction.Added;
            SaveButton.IsEnabled = !isError;
            SaveAndCloseButton.IsEnabled = !isError;
        }

        private void CompatibilityCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            // Each check box's DataContext must be a ComponentCompatibilityViewModel, or the cast
            // throws.
            var addedCompatibility = (ComponentCompatibilityViewModel)checkBox.DataContext;
            _viewModel.AddCompatibility(addedCompatibility.Component.UniqueId);
        }

        private void CompatibilityCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            var removedCompatibility = (ComponentCompatibilityViewModel)checkBox.DataContext;
            _viewModel.RemoveCompatibility(removedCompatibility.Component.UniqueId);
        }
    }
}
