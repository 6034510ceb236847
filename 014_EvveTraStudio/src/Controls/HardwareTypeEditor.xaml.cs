/*
 * Edits one hardware type. Each time the data context changes, it takes over the view model and
 * hands that view model's hardware type and collection editor to IdValidator, which needs both.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Controls
{
    /// <summary>
    /// Interaction logic for HardwareTypeEditor.xaml
    /// </summary>
    public partial class HardwareTypeEditor : UserControl
    {
        public HardwareTypeEditorViewModel ViewModel { get; set; }

        public HardwareTypeEditor()
        {
            InitializeComponent();

            DataContextChanged += HardwareTypeEditor_DataContextChanged;
        }

        private void HardwareTypeEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Becomes null when the new data context is of another type; IdValidator then keeps
            // the values from the previous view model.
            ViewModel = e.NewValue as HardwareTypeEditorViewModel;
            if (ViewModel != null)
            {
                IdValidator.HardwareType = ViewModel.HardwareType;
                IdValidator.HardwareTypeCollectionEditor = ViewModel.CollectionEditor;
            }
        }

        public event Action<object, ValidationErrorEventArgs> HardwareIdError;
        
        private void HardwareIdTextBox_Error(object sender, ValidationErrorEventArgs e)
        {
            OnHardwareIdError(sender, e);
        }

        /// <summary>
        /// Public, so the same error event can also be raised from outside the control.
        /// </summary>
        public void OnHardwareIdError(object sender, ValidationErrorEventArgs e)
        {
            HardwareIdError?.Invoke(sender, e);
        }
    }
}
