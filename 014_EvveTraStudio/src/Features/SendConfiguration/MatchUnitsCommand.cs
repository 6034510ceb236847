/*
 * Matches one system unit with one project unit in the send-configuration window. The command
 * sorts its two arguments by source. The handler first runs a hardware conflict query. On a
 * conflict it returns a failed result that carries the conflict model and the notification flag,
 * leaving the window untouched. Otherwise it records the pair, takes both units out of their
 * lists, refreshes warnings and command states, and may ask whether to overwrite a serial number.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Core.Extensions;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Infrastructure;

namespace EvveTra.Studio.Features.SendConfiguration
{
    public class MatchUnitsCommand
    {
        public MatchUnitsUnitViewModel SystemUnit { get; set; }
        public MatchUnitsUnitViewModel ProjectUnit { get; set; }
        public bool ShowConflictNotification { get; set; }
        public SendConfigurationWindowViewModel WindowViewModel { get; set; }

        public MatchUnitsCommand(MatchUnitsUnitViewModel first, MatchUnitsUnitViewModel second, bool showConflictNotification, SendConfigurationWindowViewModel windowViewModel)
        {
            // Two units from the same source cannot form a pair, so this throws before any
            // property is set.
            if (first.Source == second.Source)
            {
                throw new ApplicationException("Cannot match units from the same source.");
            }
            // identify system unit
            MatchUnitsUnitViewModel systemUnit = first.Source == UnitSourceType.System ? first : second;
            // The project unit is whichever argument was not picked as the system unit, so callers
            // may pass the two units in either order.
            MatchUnitsUnitViewModel projectUnit = systemUnit == first ? second : first;

            SystemUnit = systemUnit;
            ProjectUnit = projectUnit;
            ShowConflictNotification = showConflictNotification;
            WindowViewModel = windowViewModel;
        }
    }

    public class MatchUnitsCommandHandler : Command<MatchUnitsCommandResult>
    {
        private MatchUnitsCommand _command;
        private UnitHardwareConflictViewModel _conflictModel;

        public MatchUnitsCommandHandler(MatchUnitsCommand command)
        {
            _command = command;
        }

        public override void Execute()
        {
            // IsMatchAllowed also stores _conflictModel, which the failed result below hands back
            // to the caller.
            if (!IsMatchAllowed())
            {
                Result = new MatchUnitsCommandResult()
                {
                    IsSuccessful = false,
                    ConflictModel = _conflictModel,
                    ShowConflictNotification = _command.ShowConflictNotification
                };
                return;
            }

            // The pair constructor switches off AllowMatch on both units. Removing them from the
            // visible lists afterwards leaves the warnings and command states to be recomputed
            // from the new set of pairs.
            _command.WindowViewModel.MatchedUnitPairs.Add(new MatchingUnitPairViewModel(_command.SystemUnit, _command.ProjectUnit));
            _command.WindowViewModel.SystemUnitCollection.Units.Remove(_command.SystemUnit);
            _command.WindowViewModel.ProjectUnitCollection.Units.Remove(_command.ProjectUnit);
            _command.WindowViewModel.RefreshWarnings();
            _command.WindowViewModel.OnForceCanExecuteReEvaluationRequested();

            // A confirmation is requested only when the project serial is neither 0 nor equal to
            // the system serial. For example, project 0 gives no prompt; project 1234 with system
            // 1234 gives no prompt; project 1234 with system 5678 gives a prompt.
            if (new[] { 0u, _command.SystemUnit.SerialNumber }.Contains(_command.ProjectUnit.SerialNumber) is false)
            {
                _command.WindowViewModel.OnUnitSerialNumberOverwriteConfirmationRequested(_command.ProjectUnit, _command.SystemUnit);
            }

            Result = new MatchUnitsCommandResult()
            {
                IsSuccessful = true
            };
        }

        private bool IsMatchAllowed()
        {
            // The query receives the project unit first, then the system unit, then the project
            // model; a match is allowed only when it reports no conflicts.
            _conflictModel = Query(new UnitHardwareConflictQueryHandler(new UnitHardwareConflictQuery(_command.ProjectUnit.Unit, _command.SystemUnit.Unit, _command.WindowViewModel.ProjectModel)));

            return !_conflictModel.HasConflicts;
        }
    }

    public class MatchUnitsCommandResult
    {
        public bool IsSuccessful { get; set; }
        public bool ShowConflictNotification { get; set; }
        public UnitHardwareConflictViewModel ConflictModel { get; set; }
    }
}
