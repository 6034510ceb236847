/*
 * Subclass of CreateStandardUnitModel that fills Firmware and CreateRequest with fixed sample
 * values in place of real data. The base constructor runs first, so SaveStandardUnitCommand is
 * already wired when these properties are set. Only the values assigned here are present;
 * everything else keeps its type default.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.ProjectExplorer;

/// <summary>
/// Adds no members; it only overrides the starting state of the inherited properties.
/// </summary>
public class MockCreateStandardUnitModel : CreateStandardUnitModel
{
    /// <summary>
    /// Assigns the sample state directly to the inherited public setters, so no command or
    /// messenger call is made while building it.
    /// </summary>
    public MockCreateStandardUnitModel()
    {
        // The firmware's standard units are a proxy over a new empty list of models. It is given
        // two converters, one from a view model to its Model and one that wraps a model in a new
        // StandardUnitViewModel, so the collection starts with zero entries.
        Firmware = new FirmwareViewModel
        {
            StandardUnits = new ViewModelCollectionProxy<StandardUnitViewModel, Model.StandardUnit>(new List<Model.StandardUnit>(), vm => vm.Model, model => new StandardUnitViewModel(model))
        };

        // The request gets variant number 123, fixed text values, AddableInProjects true and 50
        // hardware match settings numbered 1 to 50 by name only, all with HardwareTypeId 0 and
        // ExcludeInMatch false. Its unit is a bare UnitViewModel whose UnitType wraps a new
        // default UnitType. Firmware and FirmwareExportService are not set on the request.
        CreateRequest = new CreateStandardUnitRequest
        {
            NewStandardUnitInfo = new CreateStandardUnitRequest.StandardUnitInfo
            {
                VariantNumber = 123,
                ArticleNumber = "ABC-123",
                ModelName = "Testmodellen",
                UnitName = "Testenheten",
                AddableInProjects = true,
                HardwareMatchSettings = new ObservableCollection<CreateStandardUnitRequest.HardwareMatchSetting>
                {
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 1" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 2" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 3" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 4" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 5" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 6" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 7" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 8" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 9" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 10" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 11" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 12" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 13" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 14" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 15" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 16" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 17" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 18" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 19" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 20" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 21" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 22" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 23" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 24" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 25" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 26" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 27" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 28" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 29" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 30" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 31" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 32" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 33" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 34" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 35" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 36" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 37" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 38" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 39" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 40" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 41" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 42" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 43" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 44" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 45" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 46" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 47" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 48" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 49" },
                    new CreateStandardUnitRequest.HardwareMatchSetting { Name = "Hårdvaruflagga 50" }
                }
            },
            Unit = new UnitViewModel
            {
                UnitType = new UnitTypeViewModel
                {
                    Model = new Model.UnitType()
                }
            }
        };
    }
}
