/*
 * Checks whether a unit chosen to receive a pasted unit would still show every signal that the
 * clipboard's connections attach to that pasted unit. Validate first collects the clipboard
 * connections that touch the pasted unit. It then writes the pasted unit's property values onto
 * the chosen project unit's view model and reevaluates its expressions, so that signal visibility
 * reflects those values. It records each connected signal that is absent or hidden, then restores
 * the saved Value and OldValue of every property and reevaluates again. The fields hold per-call
 * state shared between these steps, so one call must finish before the next begins.
 */
using System.Collections.Generic;
using System.Linq;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Queries;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Studio.Features.CopyPaste.Models;

namespace EvveTra.Studio.Features.CopyPaste.PasteIssues
{
    public class MissingVisibleConnectedUnitSignalsValidator : UnitSelectionIssueValidatorBase
    {
        private readonly ProjectViewModel _project;
        private readonly IQueryExecutor _queryExecutor;
        private readonly ClipboardSchema _clipboardSchema;

        /// <summary>
        /// Signals found missing in the current call. A signal is added once per connection end
        /// that needs it, so the same signal can appear more than once.
        /// </summary>
        private List<Signal> _missingSignals;
        private UnitNodeViewModel _unitNode;
        /// <summary>
        /// Snapshots of each property's Value and OldValue, keyed by property info id. They are
        /// taken before the pasted values are applied and are used to put those values back
        /// afterwards.
        /// </summary>
        private Dictionary<uint, object> _currentUnitPropertyValueLookup;
        private Dictionary<uint, object> _oldUnitPropertyValueLookup;
        private Connection[] _unitConnections;
        private UnitNode _unitToPaste;

        public MissingVisibleConnectedUnitSignalsValidator(
            ProjectViewModel project,
            IQueryExecutor queryExecutor,
            ClipboardSchema clipboardSchema)
        {
            _project = project;
            _queryExecutor = queryExecutor;
            _clipboardSchema = clipboardSchema;
        }

        public override ValidationResult Validate(UnitSelectionIssue issue)
        {
            // No check is needed when nothing is selected or the unit will be ignored, because
            // then no existing unit receives the paste.
            if (issue.SelectedUnit == null || issue.SelectedUnit == issue.IgnoreUnitOption)
            {
                return new ValidationResult { IsValid = true };
            }

            _unitToPaste = issue.UnitToPaste;
            _missingSignals = new List<Signal>();
            // Keeps only connections that have the pasted unit at either end. Connections between
            // other clipboard nodes play no part in this check.
            _unitConnections = _clipboardSchema.Connections
                .Where(x => x.StartNodeId.Equals(_unitToPaste.Id) || x.EndNodeId.Equals(_unitToPaste.Id))
                .ToArray();

            // With no connections, no signal needs to be visible, so the result is valid and the
            // project unit is never touched.
            if (_unitConnections.Length == 0)
            {
                return new ValidationResult { IsValid = true };
            }
                
            _unitNode = GetProjectUnitNode(issue.SelectedUnit.UnitId);

            // The order matters. Evaluation is off while the pasted values are written and is
            // triggered explicitly afterwards, so signal visibility is read only once all pasted
            // values are in place. The same pattern puts the saved values back and reevaluates,
            // which leaves the unit's properties as they were.
            RememberUnitProperties();
            DisableExpressionEvaluation();
            UpdateUnitProperties();
            EnableAndTriggerExpressionEvaluation();
            ValidateVisibleConnectedSignals();
            DisableExpressionEvaluation();
            ResetUnitProperties();
            EnableAndTriggerExpressionEvaluation();
            
            if (!_missingSignals.Any())
            {
                return new ValidationResult { IsValid = true };
            }

            // Builds one line per missing signal. For example, signals A with id 3 and B with id 7
            // give "A (ID: 3)" and "B (ID: 7)" joined by a newline, and that text fills the
            // resource format string.
            string signalString = string.Join(
                "\n",
                _missingSignals.Select(x => string.Format("{0} (ID: {1})", x.Name, x.Id)).ToArray());

            return new ValidationResult
            {
                IsValid = false,
                ValidationMessage = string.Format(
                    ResolvePasteIssuesDialogRes.MissingVisibleConnectedUnitSignalsValidator_MissingSignalsFormatString,
                    signalString)
            };
        }

        private UnitNodeViewModel GetProjectUnitNode(System.Guid unitId)
        {
            var unitQuery = new UnitQuery { Guid = unitId, Project = _project };
            // The query resolves the unit by its Guid within this project. Its node view model
            // carries the editable properties and the signals that are read here.
            UnitViewModel unitViewModel = _queryExecutor.ExecuteQuery(unitQuery);
            return unitViewModel.UnitNode;
        }

        private void RememberUnitProperties()
        {
            // ToDictionary throws if two properties share an info id.
            _currentUnitPropertyValueLookup = _unitNode.Properties.ToDictionary(x => x.Info.Id, x => x.Value);
            _oldUnitPropertyValueLookup = _unitNode.Properties.ToDictionary(x => x.Info.Id, x => x.OldValue);
        }

        private void UpdateUnitProperties()
        {
            foreach (Property propertyToPaste in _unitToPaste.Properties)
            {
                // Single throws unless exactly one project property has the pasted property's info
                // id, so both units must share the same property set.
                PropertyViewModel propVM = _unitNode.Properties.Single(x => x.Info.Id == propertyToPaste.InfoId);
                propVM.Value = propertyToPaste.Value;
            }
        }

        private void ValidateVisibleConnectedSignals()
        {
            foreach (Connection connection in _unitConnections)
            {
                // A connection whose two ends are both the pasted unit is checked at each end.
                if (connection.StartNodeId.Equals(_unitToPaste.Id))
                {
                    if (!ChanneNodeHasVisibleSignal(connection.StartSignal))
                    {
                        _missingSignals.Add(connection.StartSignal);
                    }
                }

                if (connection.EndNodeId.Equals(_unitToPaste.Id))
                {
                    if (!ChanneNodeHasVisibleSignal(connection.EndSignal))
                    {
                        _missingSignals.Add(connection.EndSignal);
                    }
                }
            }
        }

        private bool ChanneNodeHasVisibleSignal(Signal signal)
        {
            // A signal counts only if the project unit has a signal with the same id that is not
            // hidden. SingleOrDefault throws if two view models match.
            SignalViewModel visibleSignalViewModel =
                _unitNode.Signals.SingleOrDefault(x => x.Model.Id == signal.Id && !x.IsHidden);
            
            return visibleSignalViewModel != null;
        }

        private void ResetUnitProperties()
        {
            foreach (PropertyViewModel propertyViewModel in _unitNode.Properties)
            {
                // Restores both values captured before the pasted values were written. Every
                // current property must appear in the snapshot, or the dictionary lookup throws.
                propertyViewModel.Value = _currentUnitPropertyValueLookup[propertyViewModel.Info.Id];
                propertyViewModel.OldValue = _oldUnitPropertyValueLookup[propertyViewModel.Info.Id];
            }
        }

        private void DisableExpressionEvaluation()
        {
            _unitNode.IsExpressionEvaluationEnabled = false;
        }

        private void EnableAndTriggerExpressionEvaluation()
        {
            // Evaluating right after enabling applies the property changes made while evaluation
            // was off.
            _unitNode.IsExpressionEvaluationEnabled = true;
            _unitNode.EvaluateExpressions();
        }
    }
}
