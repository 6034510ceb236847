/*
 * Runs an ordered chain of issue-level validators against a ChannelSelectionIssue and writes the
 * first failure into the issue's IsValid and ValidationMessage.
 */
namespace EvveTra.Studio.Features.CopyPaste.PasteIssues
{
    using EvveTra.Studio.Core.Commands;
    using EvveTra.Studio.Core.Queries;
    using EvveTra.Studio.Features.CopyPaste.Models;
    using EvveTra.Studio.ViewModels;

    public class ChannelSelectionIssueValidator
    {
        public ChannelSelectionIssueValidatorBase[] ValidatorsInOrder { get; set; }

        public ChannelSelectionIssueValidator(ProjectViewModel project, IQueryExecutor queryExecutor, ClipboardSchema clipboardSchema, ICommandExecutor commandExecutor)
        {
            ValidatorsInOrder = new ChannelSelectionIssueValidatorBase[]
            {
                new MissingVisibleConnectedChannelSignalsValidator(project, queryExecutor, clipboardSchema, commandExecutor),
            };
        }

        public void Validate(ChannelSelectionIssue issue)
        {
            // The issue is reset to valid with an empty message first, so a failure from an
            // earlier run is cleared once every validator passes.
            issue.IsValid = true;
            issue.ValidationMessage = string.Empty;
            foreach (var validator in ValidatorsInOrder)
            {
                var validationResult = validator.Validate(issue);
                if (!validationResult.IsValid)
                {
                    issue.IsValid = false;
                    issue.ValidationMessage = validationResult.ValidationMessage;
                    // Stopping here means only the first failing validator's message is shown and
                    // later ones are not run.
                    break;
                }
            }
        }
    }
}
