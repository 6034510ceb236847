/*
 * Binds a SignalInfoEditorViewModel to the signal editor. On each data context change it passes
 * the component and signal info to the id validator, stores the view model in ViewModel and
 * subscribes to its request for status animation settings. That request is answered with a modal
 * dialog owned by the enclosing window. Data types chosen in the entry data type editor are
 * written to the stored view model. Errors from the id text box and the data type editor are
 * raised again through ValidationError.
 */
using System;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.HelpClasses;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using EvveTra.Studio.Dialogs;
using EvveTra.Studio.ViewModels.ModifyStatusAnimationSettingsWindow;

namespace EvveTra.Studio.Controls
{
    /// <summary>
    /// Interaction logic for SignalInfoEditor.xaml
    /// </summary>
    public partial class SignalInfoEditor
    {
        public SignalInfoEditor()
        {
            InitializeComponent();

            EntryDataTypeEditor.UpdateDataType += SignalDataTypeEditor_UpdateDataType;
            DataContextChanged += SignalInfoEditor_DataContextChanged;

        }

        private void SignalInfoEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = e.NewValue as SignalInfoEditorViewModel;
            // Any other context, including null, leaves the validator and ViewModel as they were.
            if (viewModel == null)
            {
                return;
            }
            this.idValidator.Component = viewModel.Component;
            this.idValidator.Signal = viewModel.Info;
            ViewModel = viewModel;
            // The dialog handler is attached to each view model that becomes the data context.
            viewModel.ModifyStatusAnimationSettingsRequested += viewModel_ModifyStatusAnimationSettingsRequested;
        }

        private void viewModel_ModifyStatusAnimationSettingsRequested(ModifyStatusAnimationSettingsWindowViewModel viewModel)
        {
            var dialog = new ModifyStatusAnimationSettingsWindow(viewModel);
            // The nearest Window ancestor becomes the dialog's owner.
            dialog.Owner = this.TryFindParent<Window>();
            // ShowDialog blocks until the dialog is closed.
            dialog.ShowDialog();
        }

        private void SignalDataTypeEditor_UpdateDataType(DataTypeViewModel newDataType)
        {
            ViewModel.DataType = newDataType;
        }

        /// <summary>
        /// Set only when the data context changes to a SignalInfoEditorViewModel.
        /// </summary>
        public SignalInfoEditorViewModel ViewModel { get; private set; }

        public event Action<ValidationErrorEventAction> ValidationError;

        private void SignalDataTypeEditor_ValidationError(ValidationErrorEventAction action)
        {
            OnValidationError(action);
        }

        private void SignalIdTextBox_Error(object sender, ValidationErrorEventArgs e)
        {
            (sender as Control).HandleValidationError(e);
            // The error action is forwarded after the control has handled the error itself.
            OnValidationError(e.Action);
        }

        private void ExpressionSetButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must hold the Popup to open; any other value makes the cast throw.
            Popup popup = (Popup)((Button) sender).Tag;
            popup.IsOpen = true;
        }

        private void OnValidationError(ValidationErrorEventAction action)
        {
            // Raising with no subscribers does nothing.
            if (ValidationError != null)
            {
                ValidationError(action);
            }
        }
    }
}
