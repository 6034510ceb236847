/*
 * Connects a PropertyInfoEditorViewModel to the editor's validators and forwards validation
 * results to listeners. When the data context becomes such a view model, the id validator gets its
 * component and property, and a numeric data type view model gets the component and property id.
 * Errors from the editor's own bindings set a tooltip on the failing control; these and errors
 * relayed from the data type editor go out through the ValidationError event. A data type chosen
 * in the type editor is written back to the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.HelpClasses;

namespace EvveTra.Studio.Controls
{
    /// <summary>
    /// Interaction logic for PropertyInfoEditor.xaml
    /// </summary>
    public partial class PropertyInfoEditor
    {
        public PropertyInfoEditor()
        {
            InitializeComponent();
            DataContextChanged += PropertyInfoEditor_DataContextChanged;
        }

        private void PropertyInfoEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A context of any other type, including null, is ignored, so the validator keeps its
            // earlier component and property.
            var viewModel = e.NewValue as PropertyInfoEditorViewModel;
            if (viewModel != null)
            {
                idValidator.Component = viewModel.Component;
                idValidator.Property = viewModel.Property;

                // Only numeric types receive the component and property id; other data types are
                // left unchanged.
                var dataTypeViewModel = viewModel.DataType as NumericTypeViewModel;
                if (dataTypeViewModel != null)
                {
                    dataTypeViewModel.Component = viewModel.Component;
                    dataTypeViewModel.PropertyId = viewModel.Id;
                }
            }
        }

        private void OnValidationError(ValidationErrorEventAction action)
        {
            // Raising with no subscribers does nothing.
            if (ValidationError != null)
            {
                ValidationError(action);
            }
        }

        public event Action<ValidationErrorEventAction> ValidationError;

        /// <summary>
        /// For an exception rule the inner exception's message is preferred over the error content;
        /// an added error with no content, or any removed error, clears the tooltip.
        /// </summary>
        private void PropertyInfoEditor_ValidationError(object sender, ValidationErrorEventArgs e)
        {
            var control = sender as Control;
            if (e.Action == ValidationErrorEventAction.Added)
            {
                if (e.Error.RuleInError is ExceptionValidationRule)
                {
                    control.ToolTip = e.Error.Exception.InnerException != null ? e.Error.Exception.InnerException.Message : e.Error.ErrorContent.ToString();
                }
                else if (e.Error.ErrorContent != null)
                {
                    control.ToolTip = e.Error.ErrorContent.ToString();
                }
                else
                {
                    control.ToolTip = null;
                }
            }
            else
            {
                control.ToolTip = null;
            }

            // Both added and removed actions are forwarded, so listeners can track when errors
            // appear and when they clear.
            OnValidationError(e.Action);
        }

        private void PropertyDataTypeEditor_ValidationError(ValidationErrorEventAction obj)
        {
            OnValidationError(obj);
        }

        private void PropertyDataTypeEditor_UpdateDataType(EvveTra.Studio.ViewModels.DataTypeViewModel newDataType)
        {
            // The new type replaces the view model's DataType.
            var viewModel = DataContext as PropertyInfoEditorViewModel;
            viewModel.DataType = newDataType;
        }
    }
}
