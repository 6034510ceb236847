/*
 * Code-behind for the window that creates a standard unit. It binds the window to a
 * CreateStandardUnitModel, hands the variant-number validator the firmware's existing standard
 * units and the unit type id, and closes itself when a StandardUnitCreatedMessage arrives.
 * Validation errors on the variant number box disable the save button until they clear.
 */
using System.Windows;
using System.Windows.Controls;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.ViewModels;
using GalaSoft.MvvmLight.Messaging;

namespace EvveTra.Studio.Features.ProjectExplorer
{
    /// <summary>
    /// Interaction logic for CreateStandardUnitWindow.xaml
    /// </summary>
    public partial class CreateStandardUnitWindow : InfrastructureWindow
    {
        public CreateStandardUnitWindow(CreateStandardUnitModel model)
        {
            // InitializeComponent must run first, because VariantNumberValidator and SaveButton
            // are created by loading the markup.
            InitializeComponent();
            CloseWindowWhenStandardUnitCreated();
            DataContext = model;
            InitVariantNumberValidator(model);
        }

        private void CloseWindowWhenStandardUnitCreated()
        {
            // The message content is ignored, so any StandardUnitCreatedMessage closes this
            // window.
            RegisterMessage<StandardUnitCreatedMessage>(_ => Close());
        }

        private void InitVariantNumberValidator(CreateStandardUnitModel model)
        {
            // model.Firmware and model.CreateRequest.Unit.UnitType must be non-null, or this
            // throws NullReferenceException while the window is being constructed.
            VariantNumberValidator.ExistingStandardUnits = model.Firmware.StandardUnits;
            VariantNumberValidator.UnitTypeId = model.CreateRequest.Unit.UnitType.Id;
        }

        private void VariantNumberTextBox_Error(object sender, ValidationErrorEventArgs args)
        {
            // Senders that are not a Control are ignored, leaving the save button as it is.
            if (sender is Control control)
            {
                control.HandleValidationError(
                    args,
                    onError: () => SaveButton.IsEnabled = false,
                    onClear: () => SaveButton.IsEnabled = true);
            }
        }
    }
}
