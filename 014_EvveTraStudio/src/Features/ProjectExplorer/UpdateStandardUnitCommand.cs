/*
 * Applies edited values to one standard unit of a firmware. When the request asks for it, the
 * firmware is then saved through the request's export service.
 */
using System.Linq;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Core.AutoMapper;
using static EvveTra.Studio.Model.StandardUnit;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.ProjectExplorer
{
    public class UpdateStandardUnitCommand : Command
    {
        private StandardUnitViewModel _standardUnit;
        
        public UpdateStandardUnitRequest Request { get; set; }

        public override void Execute()
        {
            // The order is required: the unit is found by its original variant number before
            // UpdateStandardUnit may change that number.
            GetStandardUnit();
            UpdateStandardUnit();
            PersistChangesIfRequested();
        }

        private void GetStandardUnit()
        {
            // Single throws when no unit, or more than one unit, has the original variant number.
            _standardUnit = Request.Firmware.StandardUnits.Single(x => x.VariantNumber == Request.OriginalStandardUnit.VariantNumber);
        }

        private void UpdateStandardUnit()
        {
            _standardUnit.VariantNumber = Request.UpdateStandardUnitInfo.VariantNumber;
            _standardUnit.ArticleNumber = Request.UpdateStandardUnitInfo.ArticleNumber;
            _standardUnit.ModelName = Request.UpdateStandardUnitInfo.ModelName;
            _standardUnit.AddableInProjects = Request.UpdateStandardUnitInfo.AddableInProjects;
            
            // The match settings are mapped to the model's HardwareMatchSetting type, and the unit
            // name is written straight onto the model.
            _standardUnit.Model.HardwareMatchSettings = Request.UpdateStandardUnitInfo.HardwareMatchSettings.MapTo<HardwareMatchSetting>();
            _standardUnit.Model.Unit.Name = Request.UpdateStandardUnitInfo.UnitName;
        }

        private void PersistChangesIfRequested()
        {
            if (Request.PersistChanges)
            {
                // Without PersistChanges, nothing is saved here.
                Request.FirmwareExportService.SaveFirmware(Request.Firmware.firmware);
            }
        }
    }
}
