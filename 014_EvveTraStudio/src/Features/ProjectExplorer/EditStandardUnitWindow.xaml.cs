/*
 * Hosts the standard unit edit dialog and binds it to the given model. The window closes itself
 * when the model's close request message arrives. It seeds the variant number validator from the
 * model's update request. It keeps Save disabled while the variant number field has a validation
 * error.
 */
using System.Windows;
using System.Windows.Controls;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.Infrastructure;

namespace EvveTra.Studio.Features.ProjectExplorer
{
    /// <summary>
    /// Interaction logic for EditStandardUnitWindow.xaml
    /// </summary>
    public partial class EditStandardUnitWindow : InfrastructureWindow
    {
        public EditStandardUnitWindow(EditStandardUnitModel model)
        {
            InitializeComponent();
            
            CloseWindowWhenRequested();
            DataContext = model;
            InitVariantNumberValidator(model);
        }
        
        private void CloseWindowWhenRequested()
        {
            this.RegisterMessage<EditStandardUnitModel.CloseWindowRequest>(_ => Close());
        }
        
        /// <summary>
        /// The validator receives the unit's current variant number, the firmware's existing
        /// standard units and the unit type id, all read from the update request the mappings
        /// built.
        /// </summary>
        private void InitVariantNumberValidator(EditStandardUnitModel model)
        {
            VariantNumberValidator.OriginalVariantNumber = model.UpdateRequest.OriginalStandardUnit.VariantNumber;
            VariantNumberValidator.ExistingStandardUnits = model.UpdateRequest.Firmware.StandardUnits;
            VariantNumberValidator.UnitTypeId = model.UpdateRequest.OriginalStandardUnit.UnitType.Id;
        }

        private void VariantNumberTextBox_Error(object sender, ValidationErrorEventArgs args)
        {
            // Senders that are not controls are ignored, so Save is left as it was.
            if (sender is not Control inputUiElement) return;
            inputUiElement.HandleValidationError(args, 
                onError: () => { SaveButton.IsEnabled = false; },
                onClear: () => { SaveButton.IsEnabled = true; });
        }
    }
}
