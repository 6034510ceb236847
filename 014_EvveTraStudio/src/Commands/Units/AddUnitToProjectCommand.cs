/*
 * Creates a unit from either a unit type or a standard unit and adds it to a project. Execute
 * first checks whether the new unit may coexist with, or replace, the current master unit. It then
 * validates the request, builds the unit and enforces the type's per-project maximum. Before
 * adding the unit, it gives the unit a free name and the lowest free id. Any failed check stops
 * the command without adding anything, usually after showing a message through the project
 * messenger. The unit being built is kept in _unit and handed on from step to step.
 */
using System;
using System.Linq;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Events;
using EvveTra.Studio.Features.SchemaHandling;
using EvveTra.Studio.Messages;
using EvveTra.Studio.Model;
using EvveTra.Studio.Queries.Projects;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Wpf.Controls.Dialogs.WpfMessageBox;

namespace EvveTra.Studio.Commands.Units
{
    public class AddUnitToProjectCommand : Command<UnitViewModel>
    {
        /// <summary>
        /// The unit under construction. It is set by CreateNewUnit and read by all later steps.
        /// </summary>
        private Unit _unit;

        public AddUnitToProjectRequest Request { get; set; }

        public override void Execute()
        {
            // A false result from CheckMaster ends the command with Result left unset.
            if (!CheckMaster())
            {
                return;
            }

            ValidateRequest();
            CreateNewUnit();
            
            if(!ValidateNumberOfUnits())
                return;
            
            EnsureUniqueUnitName();
            EnsureUniqueUnitId();
            AddToProject();
        }

        /// <summary>
        /// Returns true when adding may proceed. If no master exists, the unit is allowed. A
        /// stand-alone master blocks every addition. A standard unit whose unit is not a project
        /// master is always allowed. Otherwise the unit is allowed unless its type has both
        /// hardware type id 31 and type id 101.
        /// </summary>
        private bool CheckMaster()
        {
            var existingMaster = Request.Project.Project.GetMasterUnit();
            if (existingMaster == null)
                return true;

            if (existingMaster.IsProjectStandAloneMaster)
            {
                Request.Project.Messenger.Send(new ShowFailedToAddUnitAsStandAloneMasterModeErrorMessage(existingMaster));
                return false;
            }
            
            // The property pattern matches only when StandardUnit is non-null and its unit's
            // IsProjectMaster is not true.
            if (Request.StandardUnit is {Model.Unit.IsProjectMaster: not true})
            {
                return true;
            }

            const uint femPowerHardwareTypeId = 31;
            const ushort femPowerUnitTypeId = 101;
            if (Request.UnitType != null)
            {
                if (Request.UnitType.Model.UnitHardwareTypes.All(uht => uht.Id != femPowerHardwareTypeId) ||
                    Request.UnitType.Model.Id != femPowerUnitTypeId)
                {
                    return true;
                }
            }

            var unitType = Request.StandardUnit?.Model.Unit.UnitType ?? Request.UnitType.Model;

            // Runs the check with no explicit components and the candidate type as the only master
            // type. An invalid result means components in the schema need a master that this type
            // cannot provide.
            var checkForComponentsMissingRequiredMasterUnitResult = ExecuteCommand(
                new CheckForComponentsMissingRequiredMasterUnitCommandHandler(
                    new CheckForComponentsMissingRequiredMasterUnitCommand(Request.Project,
                        Array.Empty<ComponentNodeViewModel>())
                    {
                        MasterUnitTypes = new[] {unitType}
                    }));

            if (checkForComponentsMissingRequiredMasterUnitResult.IsValid)
            {
                if (unitType.Id == femPowerUnitTypeId)
                {
                    // Replacing the master needs the user's explicit Yes. The dialog defaults to
                    // No.
                    var dialogResult = WpfMessageBox.Show(
                        string.Format(MainWindowRes.MasterUnitReplaceQuestionText, existingMaster.Name,
                            unitType.Name),
                        MainWindowRes.MasterUnitReplaceQuestionTitle, WpfMessageBoxButton.YesNo,
                        WpfMessageBoxImage.Question, WpfMessageBoxResult.No);

                    return dialogResult == WpfMessageBoxResult.Yes;
                }
                return true;
            }

            // The rejection message carries the current master and the check result, so the
            // blocking components can be reported.
            Request.Project.Messenger.Send(
                new ProjectMasterUnitIsRequiredByComponentsInSchemaMessage(Request.Project.GetMasterUnit(),
                    checkForComponentsMissingRequiredMasterUnitResult));
            return false;
        }

        private void ValidateRequest()
        {
            // This runs after CheckMaster, so it only guards the creation steps that follow.
            if (Request.UnitType == null && Request.StandardUnit == null)
                throw new Exception("You must provide a unit type or a standard unit in order to create the unit.");
        }

        private bool ValidateNumberOfUnits()
        {
            // A type without MaxCountInProject has no limit. With a limit of 2 and 2 such units
            // already in the project, the count is 2 >= 2 and the unit is rejected.
            if (_unit.UnitType.MaxCountInProject.HasValue)
            {
                var totalCount = Query(new UnitTypeCountInProjectQuery
                {
                    Project = Request.Project,
                    UnitType = _unit.UnitType
                });
                if (totalCount>=_unit.UnitType.MaxCountInProject)
                {
                    Request.Project.Messenger.Send(new ShowMessageBox
                        {
                            Title = ProjectRes.CannotAddUnit,
                            Text = string.Format(ProjectRes.CannotAddUnitExceededMaxCount,
                                _unit.UnitType.MaxCountInProject),
                            Image = WpfMessageBoxImage.Exclamation,
                            Button = WpfMessageBoxButton.OK,
                            DefaultResult = WpfMessageBoxResult.OK
                        }
                    );
                    return false;
                }
            }

            return true;
        }

        private void CreateNewUnit()
        {
            // When both are set, UnitType takes precedence over StandardUnit.
            if (Request.UnitType != null)
                CreateUnitFromUnitType();
            else if (Request.StandardUnit != null)
                CreateUnitFromStandardUnit();
        }

        private void CreateUnitFromUnitType()
        {
            _unit = new Unit(Request.UnitType.Model);
        }

        private void CreateUnitFromStandardUnit()
        {
            // The clone is the object that gets edited. It then records the standard unit and
            // variant it was made from.
            _unit = (Unit) Request.StandardUnit.Model.Unit.Clone();
            _unit.StandardUnit = Request.StandardUnit.Model;
            _unit.StandardUnitVariantNumber = Request.StandardUnit.VariantNumber;
            AddMissingChannelGroups();
        }

        private void AddMissingChannelGroups()
        {
            // Adds a UnitChannelGroup for each channel group of the unit type that the unit lacks,
            // matched by ChannelGroupId.
            var missingChannelGroups = _unit.UnitType.ChannelGroups
                .Where(cg => !_unit.UnitChannelGroups.Select(ucg => ucg.ChannelGroupId).Contains(cg.Id)).ToArray();

            foreach (var missingChannelGroup in missingChannelGroups)
            {
                _unit.UnitChannelGroups.Add(new UnitChannelGroup(missingChannelGroup, _unit));
            }
        }

        private void EnsureUniqueUnitName()
        {
            var attempt = 1;
            var unitName = _unit.Name;

            // The suffix is always added to the original name. With "Pump" and "Pump (1)" taken,
            // the loop tries "Pump (1)" and then settles on "Pump (2)".
            while (Request.Project.Units.Any(unit => unit.Name == unitName))
            {
                unitName = $"{_unit.Name} ({attempt++})";
            }

            _unit.Name = unitName;
        }

        private void EnsureUniqueUnitId()
        {
            // Picks the lowest unused id starting from 1. With ids 1, 2 and 4 taken, the unit gets
            // 3.
            byte id = 1;
            while (Request.Project.Units.Any(u => u.Id == id))
                id++;
            _unit.Id = id;
        }

        private void AddToProject()
        {
            Result = new UnitViewModel(_unit, Request.Project, true);

            // The lookup runs before Result is added, so it finds the existing master rather than
            // the new unit.
            var master = Request.Project.Units.FirstOrDefault(u => u.IsProjectMaster);
            // When a new master joins a project that already has one, the old master's
            // MasterModule property, if present, is set to the Slave value. The old master is then
            // refreshed so that its view reflects the change.
            if (master != null && _unit.IsProjectMaster)
            {
                Request.Project.Units.Add(Result);
                var masterModuleProperty = master.UnitNode.Properties.SingleOrDefault(p => p.Info.PropertyInfo.Id == PropertyInfo.WellKnownId.MasterModule);
                if (masterModuleProperty != null)
                {
                    masterModuleProperty.Value = PropertyInfo.WellKnownValue.MasterModuleProperty.Slave;
                }

                master.Refresh();
            }
            else
            {
                Request.Project.Units.Add(Result);
            }
        }
    }
}
