/*
 * Adds a fake unit to an upgrade dialog's unit list. It looks up the unit type in the dialog's
 * current firmware, builds a Unit with the requested user-program flag, and can make the unit a
 * master. It then names the unit from these settings and wraps it in an upgradeable-unit view
 * model.
 */
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.UpgradeFirmware
{
    using System.Linq;

    /// <summary>
    /// Utility class to create fake units for UI development under Debug
    /// </summary>
    public static class TestUnitCreator
    {
        /// <summary>
        /// Adds a fake unit to the list of potential units to upgrade
        /// </summary>
        public static void AddTestUnit(this UpgradeFirmwareDialogViewModel dialogModel, byte typeId, bool hasValidUserProgram, bool isMaster = false)
        {
            // Single throws if the current firmware has no unit type with this id, or has more
            // than one.
            var unitType = dialogModel.CurrentFirmware.UnitTypes.Single(ut => ut.Id == typeId);

            var unit = new Unit(unitType)
            {
                HasValidUserProgram = hasValidUserProgram
            };

            // A master unit needs both the master capability and the master-module property value.
            // The name below reads IsProjectMaster, so it has to be built after this block.
            if (isMaster)
            {
                unit.HardwareSupport.Add(new HardwareTypeSupport(new HardwareType { Id = HardwareType.WellKnownId.MasterModuleCapability }));
                // Single throws unless the unit node has exactly one master-module property.
                var masterModuleProperty = unit.UnitNode.Properties.Single(p => p.PropertyInfo.Id == PropertyInfo.WellKnownId.MasterModule);
                masterModuleProperty.Data.Value = PropertyInfo.WellKnownValue.MasterModuleProperty.MasterModule;
            }


            unit.Name = $"Enhetstyp: {unit.UnitType.Name} (ID: {typeId}), giltigt användarprogram: {(hasValidUserProgram ? "ja" : "nej")}, master: {(unit.IsProjectMaster ? "ja" : "nej")}";
            var uInfo = new UnitFirmwareInformation {Unit = unit};

            dialogModel.Units.Add(new FirmwareUpgradeableUnitViewModel(uInfo, dialogModel));
        }
    }
}
