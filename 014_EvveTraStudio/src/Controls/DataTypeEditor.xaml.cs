/*
 * Lets the user edit a data type and its validation, and reports each change to the host through
 * events rather than by changing the data context. Choosing a type name in the combo box creates a
 * new model and a matching view model, and UpdateDataType carries that view model out. A
 * numeric-type data context also sets up a shared validation rule. Input validation errors become
 * tooltip text and are raised again through ValidationError. The set-editor popups open from a
 * button whose Tag holds the popup, and close from a button inside that popup.
 */
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EvveTra.Studio.Controls
{
    /// <summary>
    /// Interaction logic for DataTypeEditor.xaml
    /// </summary>
    public partial class DataTypeEditor : UserControl
    {
        public DataTypeEditor()
        {
            InitializeComponent();
            
            this.DataContextChanged += DataTypeEditor_DataContextChanged;
            // The selection handler is attached only once the control has loaded, so selection
            // changes made before then do not raise UpdateDataType.
            this.Loaded += ((s, args) => {
                DataTypeNamesComboBox.SelectionChanged += DataTypeNamesComboBox_SelectionChanged;
            });
        }

        private void DataTypeEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a NumericTypeViewModel context sets up the validator; any other context, or
            // null, leaves it as it was.
            var vm = e.NewValue as NumericTypeViewModel;
            
            if (vm == null)
            {
                return;
            }

            // The rule is taken from the resources rather than created here, so the Component and
            // PropertyId set on it reach the bindings that use that resource.
            var validator = (HelpClasses.Validators.SetVisibilityExpressionValidationRule)FindResource("SetVisibilityExpressionValidationRule");
            validator.Component = vm.Component;
            validator.PropertyId = vm.PropertyId;
        }

        private void DataTypeNamesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combo = (sender as ComboBox);
            // SelectedValue must be a string or null; a null or empty name creates nothing and
            // raises no event.
            var selectedValue = (String)combo.SelectedValue;

            if (!String.IsNullOrEmpty(selectedValue))
            {
                var dataType = Model.DataType.CreateType(selectedValue);
                // The view model is chosen by the runtime type that CreateType returns. A type
                // matching none of the four branches is passed on as null.
                DataTypeViewModel dataTypeViewModel = null;

                if (dataType is BitType)
                {
                    dataTypeViewModel = new BitTypeViewModel((BitType)dataType);
                }
                else if (dataType is NumericType)
                {
                    dataTypeViewModel = new NumericTypeViewModel((NumericType)dataType);
                }
                else if(dataType is StringType)
                {
                    dataTypeViewModel = new StringTypeViewModel((StringType)dataType);
                }
                else if (dataType is StringUTF16LEType)
                {
                    dataTypeViewModel = new StringUTF16LETypeViewModel((StringUTF16LEType)dataType);
                }

                this.OnUpdateDataType(dataTypeViewModel);
            }
        }

        public event Action<DataTypeViewModel> UpdateDataType;
        public void OnUpdateDataType(DataTypeViewModel newDataType)
        {
            // With no subscriber the new view model is dropped.
            UpdateDataType?.Invoke(newDataType);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void TextBox_Error(object sender, ValidationErrorEventArgs e)
        {
            var control = sender as Control;
            // Stays empty when the error is being removed, so the tooltip is cleared once the
            // input becomes valid again.
            string errorString = String.Empty;

            if (e.Action == ValidationErrorEventAction.Added)
            {
                if (e.Error.RuleInError is ExceptionValidationRule)
                {
                    // For exceptions from binding conversion, the inner exception's message comes
                    // first. A bare FormatException gets the shared format message, and any other
                    // exception falls back to the error content.
                    if (e.Error.Exception.InnerException != null)
                    {
                        errorString = e.Error.Exception.InnerException.Message;
                    }
                    else if (e.Error.Exception is FormatException)
                    {
                        errorString = ViewModels.Resources.CommonRes.InputStringNotInCorrectFormatErrorMessage;
                    }
                    else
                    {
                        errorString = e.Error.ErrorContent.ToString();
                    }
                }
                else if (e.Error.ErrorContent != null)
                { 
                    errorString = e.Error.ErrorContent.ToString();
                }
            }

            control.ToolTip = errorString;

            // Raised for both Added and Removed, so listeners can count open errors.
            OnValidationError(e.Action);
        }

        public event Action<ValidationErrorEventAction> ValidationError;
        private void OnValidationError(ValidationErrorEventAction action)
        {
            ValidationError?.Invoke(action);
        }

        private void EditSetButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must hold the Popup to open; any other Tag throws on the cast.
            Popup documentsMenu = (Popup)((Button)sender).Tag;
            documentsMenu.IsOpen = true;
        }

        private void SetEditorOKButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes only the Popup found above this button; if there is none, nothing happens.
            Popup popup = (sender as Button).TryFindParent<Popup>();
            if (popup != null)
            {
                popup.IsOpen = false;
            }
        }
    }
}
