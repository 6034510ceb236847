namespace EvveTra.Studio.Features.CopyPaste.PasteIssues
{
    using System.Collections.Generic;
    using EvveTra.Studio.Core.Queries;
    using EvveTra.Studio.Features.CopyPaste.Models;
    using EvveTra.Studio.Queries;
    using EvveTra.Studio.ViewModels;
    using EvveTra.Studio.ViewModels.Resources;
    using ChannelNode = EvveTra.Studio.Features.CopyPaste.Models.ChannelNode;

    /// <summary>
    /// Decides which project channels can take the copied channel: not placed already, with the
    /// hardware and the channel settings that the copy needs. The first failing check gives the
    /// option's message.
    /// </summary>
    public class ChannelOptionsValidator
    {
        private readonly ProjectViewModel _project;
        private readonly IQueryExecutor _queryExecutor;
        private readonly ChannelOptionValidatorBase[] _validatorsInOrder;

        public ChannelOptionsValidator(ProjectViewModel project, IQueryExecutor queryExecutor, ChannelNode channelToPaste, ClipboardSchema clipboardSchema)
        {
            _project = project;
            _queryExecutor = queryExecutor;
            _validatorsInOrder = new ChannelOptionValidatorBase[]
            {
                new CompatibleHardwareSettingsChannelOptionValidator(channelToPaste, project, queryExecutor),
                new CompatibleChannelSettingsChannelOptionvalidator(channelToPaste, project, queryExecutor)
            };
        }

        public void Validate(IEnumerable<ChannelSelectionIssue.ChannelOption> options)
        {
            foreach (var option in options)
            {
                // Each option is reset first, so a message from an earlier run never stays on an
                // option that now passes.
                option.IsValid = true;
                option.ValidationMessage = string.Empty;

                // Placement is checked before any validator and ends the checks, so a placed
                // channel always shows the placed message, not a settings mismatch.
                if (_queryExecutor.ExecuteQuery(new IsChannelPlacedQuery { ChannelId = option.ChannelId, ChannelGuid = option.Id, Project = _project }))
                {
                    option.IsValid = false;
                    option.ValidationMessage = CommonRes.HasAlreadyBeenAlreadyPlaced;
                    continue;
                }

                // Stops at the first failing validator, so the array order decides which message
                // shows.
                foreach (var validator in _validatorsInOrder)
                {
                    var result = validator.Validate(option);
                    if (!result.IsValid)
                    {
                        option.IsValid = false;
                        option.ValidationMessage = result.ValidationMessage;
                        break;
                    }
                }
            }
        }
    }
}
