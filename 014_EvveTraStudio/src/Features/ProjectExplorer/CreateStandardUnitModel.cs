/*
 * Dialog view model for creating a standard unit. Its constructor wires SaveStandardUnitCommand to
 * SaveStandardUnit, which runs a CreateStandardUnitCommand on whatever CreateRequest holds at that
 * moment, using this model's Messenger. The label properties just pass resource strings through.
 */
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Windows.Core.Commands;

namespace EvveTra.Studio.Features.ProjectExplorer;

public class CreateStandardUnitModel : InfrastructureViewModel
{
    public FirmwareViewModel Firmware { get; set; }

    public CreateStandardUnitRequest CreateRequest { get; set; }

    public RelayCommand SaveStandardUnitCommand { get; set; }

    public string ModelNameLabelText => StandardUnitEditorRes.ModelNameLabelText;

    public string UnitNameLabelText => StandardUnitEditorRes.UnitNameLabelText;

    public string AddableInProjectsLabelText => StandardUnitEditorRes.AddableInProjectLabelText;

    public string HardwareMatchSettingsLabelText => StandardUnitEditorRes.HardwareMatchSettingsLabelText;

    public CreateStandardUnitModel()
    {
        CreateSaveCommand();
    }

    private void CreateSaveCommand()
    {
        SaveStandardUnitCommand = new RelayCommand(SaveStandardUnit);
    }

    public void SaveStandardUnit()
    {
        // CreateRequest is read on each save, so it must be filled before the command runs.
        Command(new CreateStandardUnitCommand(CreateRequest, Messenger));
    }
}
