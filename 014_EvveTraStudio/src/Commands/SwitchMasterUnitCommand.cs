/*
 * Demotes the current master unit: its MasterModule property is set to Slave and the unit is
 * refreshed. Execute reads only CurrentMasterUnit from the request and does nothing when it is
 * null.
 */
using System.Linq;
using EvveTra.Studio.Core.Commands;

namespace EvveTra.Studio.Commands;

public class SwitchMasterUnitRequest
{
    public ViewModels.ProjectViewModel Project { get; set; }
    public ViewModels.UnitViewModel UnitToSetToMaster { get; set; }
    public ViewModels.UnitViewModel CurrentMasterUnit { get; set; }
}

public class SwitchMasterUnitCommand : Command
{
    private readonly SwitchMasterUnitRequest _request;

    public SwitchMasterUnitCommand(SwitchMasterUnitRequest request)
    {
        _request = request;
    }

    public override void Execute()
    {
        if (_request.CurrentMasterUnit != null)
        {
            // SingleOrDefault throws if more than one property has the MasterModule id. If none
            // has it, only Refresh runs.
            var prop = _request.CurrentMasterUnit.UnitNode.Properties
                .SingleOrDefault(p => p.Info.PropertyInfo.Id == Model.PropertyInfo.WellKnownId.MasterModule);
            if (prop != null)
            {
                prop.Value = Model.PropertyInfo.WellKnownValue.MasterModuleProperty.Slave;
            }

            _request.CurrentMasterUnit.Refresh();
        }
    }
}
