/*
 * Checks whether a channel offered as a paste target uses exactly the same main channel setting id
 * and channel setting id as the copied channel. The option's ChannelId and Id are turned into a
 * project channel through a ChannelQuery. The copied channel's direction decides whether the input
 * pair or the output pair of settings is compared. On a mismatch, a formatted message naming the
 * copied channel's settings is set.
 */
namespace EvveTra.Studio.Features.CopyPaste.PasteIssues
{
    using EvveTra.Studio.Core.Queries;
    using EvveTra.Studio.Features.CopyPaste.Models;
    using ChannelNode = EvveTra.Studio.Features.CopyPaste.Models.ChannelNode;
    using EvveTra.Studio.Model;
    using EvveTra.Studio.ViewModels;
    using EvveTra.Studio.ViewModels.Resources;

    public class CompatibleChannelSettingsChannelOptionvalidator : ChannelOptionValidatorBase
    {
        private readonly ProjectViewModel _project;
        private readonly ChannelNode _channelToPaste;
        private readonly IQueryExecutor _queryExecutor;

        public CompatibleChannelSettingsChannelOptionvalidator(ChannelNode channelToPaste, ProjectViewModel project, IQueryExecutor queryExecutor)
        {
            _channelToPaste = channelToPaste;
            _queryExecutor = queryExecutor;
            _project = project;
        }

        public override ValidationResult Validate(ChannelSelectionIssue.ChannelOption channelOption)
        {
            var channel = _queryExecutor.ExecuteQuery(new Queries.ChannelQuery
            {
                Id = channelOption.ChannelId,
                Guid = channelOption.Id,
                Project = _project
            });


            var result = new ValidationResult();
            // Any direction other than Input, Both included, takes the else branch and compares
            // only the output settings.
            if (_channelToPaste.Direction == ChannelDirection.Input)
            {
                // Both ids must be equal: a copied channel with main setting 3 and setting 7 fails
                // against a target with main setting 3 and setting 8.
                result.IsValid = _channelToPaste.InMainChannelSetting.Id == channel.InMainChannelSetting.Id &&
                    _channelToPaste.InChannelSetting.Id == channel.InChannelSetting.Id;

                if (!result.IsValid)
                {
                    // The message is filled from the copied channel's setting names and ids, not
                    // the target's, so it tells the user what the target would need.
                    result.ValidationMessage = string.Format(ResolvePasteIssuesDialogRes.CompatibleChannelSettingsChannelOptionValidator_InChannelSettingsNotMatchingUpFormatString,
                                                             _channelToPaste.InMainChannelSetting.Name,
                                                             _channelToPaste.InMainChannelSetting.Id,
                                                             _channelToPaste.InChannelSetting.Name,
                                                             _channelToPaste.InChannelSetting.Id);
                }
            }
            else
            {
                result.IsValid = _channelToPaste.OutMainChannelSetting.Id == channel.OutMainChannelSetting.Id &&
                      _channelToPaste.OutChannelSetting.Id == channel.OutChannelSetting.Id;

                if (!result.IsValid)
                {
                    result.ValidationMessage = string.Format(ResolvePasteIssuesDialogRes.CompatibleChannelSettingsChannelOptionValidator_OutChannelSettingsNotMatchingUpFormatString,
                                                             _channelToPaste.OutMainChannelSetting.Name,
                                                             _channelToPaste.OutMainChannelSetting.Id,
                                                             _channelToPaste.OutChannelSetting.Name,
                                                             _channelToPaste.OutChannelSetting.Id);
                }
            }
            return result;
        }
    }
}
