using System.Collections.Generic;
using System.Linq;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Features.CopyPaste.Models;
using EvveTra.Studio.Queries;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.Features.CopyPaste.PasteIssues
{
    /// <summary>
    /// The channel counterpart of MissingVisibleConnectedUnitSignalsValidator: with the copied
    /// property values put on the selected channel's node for a moment, every signal that a copied
    /// connection uses must be visible on it. The channel settings need no such trial: the option
    /// validators already require the copied ones.
    /// </summary>
    public class MissingVisibleConnectedChannelSignalsValidator : ChannelSelectionIssueValidatorBase
    {
        private readonly ProjectViewModel _project;
        private readonly IQueryExecutor _queryExecutor;
        private readonly ClipboardSchema _clipboardSchema;

        public MissingVisibleConnectedChannelSignalsValidator(ProjectViewModel project, IQueryExecutor queryExecutor,
            ClipboardSchema clipboardSchema, ICommandExecutor commandExecutor)
        {
            _project = project;
            _queryExecutor = queryExecutor;
            _clipboardSchema = clipboardSchema;
        }

        public override ValidationResult Validate(ChannelSelectionIssue issue)
        {
            var option = issue.SelectedChannel;
            // No selection, or the ignore option, pastes no channel, so no signal can be missing.
            if (option == null || option == issue.IgnoreChannelOption)
            {
                return new ValidationResult { IsValid = true };
            }

            var channelToPaste = issue.ChannelNode;
            var connections = _clipboardSchema.Connections
                .Where(x => x.StartNodeId.Equals(channelToPaste.Id) || x.EndNodeId.Equals(channelToPaste.Id))
                .ToArray();

            // With no copied connection at this channel, no signal can be missing.
            if (connections.Length == 0)
            {
                return new ValidationResult { IsValid = true };
            }

            var channel = _queryExecutor.ExecuteQuery(new ChannelQuery { Id = option.ChannelId, Guid = option.Id, Project = _project });
            if (channel == null)
            {
                return new ValidationResult { IsValid = true };
            }

            // The copied channel's direction picks the input or the output node of the project
            // channel.
            var node = channelToPaste.Direction == Model.ChannelDirection.Input ? channel.InChannelNode : channel.OutChannelNode;

            // Values and old values are saved by property id before the trial so both can be put
            // back; two properties with the same id would make ToDictionary throw.
            var currentValues = node.Properties.ToDictionary(x => x.Info.Id, x => x.Value);
            var oldValues = node.Properties.ToDictionary(x => x.Info.Id, x => x.OldValue);

            // Evaluation is off while the copied values go in, so expressions run once on the full
            // set rather than after each property.
            node.IsExpressionEvaluationEnabled = false;
            foreach (var property in channelToPaste.Properties)
            {
                // A copied property with no matching info id on the node is skipped;
                // SingleOrDefault throws if two node properties share one.
                var propertyViewModel = node.Properties.SingleOrDefault(x => x.Info.Id == property.InfoId);
                if (propertyViewModel != null)
                {
                    propertyViewModel.Value = property.Value;
                }
            }
            node.IsExpressionEvaluationEnabled = true;
            node.EvaluateExpressions();

            var missingSignals = new List<Signal>();
            foreach (var connection in connections)
            {
                // A connection can start and end at this channel; each end is checked on its own
                // and can add one signal.
                if (connection.StartNodeId.Equals(channelToPaste.Id) && !HasVisibleSignal(node, connection.StartSignal))
                {
                    missingSignals.Add(connection.StartSignal);
                }

                if (connection.EndNodeId.Equals(channelToPaste.Id) && !HasVisibleSignal(node, connection.EndSignal))
                {
                    missingSignals.Add(connection.EndSignal);
                }
            }

            // The node gets its own values and old values back before any result is returned, so
            // the trial leaves the project channel as it was.
            node.IsExpressionEvaluationEnabled = false;
            foreach (var propertyViewModel in node.Properties)
            {
                propertyViewModel.Value = currentValues[propertyViewModel.Info.Id];
                propertyViewModel.OldValue = oldValues[propertyViewModel.Info.Id];
            }
            node.IsExpressionEvaluationEnabled = true;
            node.EvaluateExpressions();

            if (!missingSignals.Any())
            {
                return new ValidationResult { IsValid = true };
            }

            return new ValidationResult
            {
                IsValid = false,
                ValidationMessage = string.Format(
                    ResolvePasteIssuesDialogRes.MissingVisibleConnectedChannelSignalsValidator_MissingSignalsFormatString,
                    string.Join("\n", missingSignals.Select(x => string.Format("{0} (ID: {1})", x.Name, x.Id))))
            };
        }

        private static bool HasVisibleSignal(ChannelNodeViewModel node, Signal signal)
        {
            return node.Signals.Any(x => x.Model.Id == signal.Id && !x.IsHidden);
        }
    }
}
