/*
 * Checks whether a candidate target channel can host the copied channel's settings, less strictly
 * than an exact match. The target only has to offer the copied main channel setting among its
 * available ones. The copied channel setting, when it is found under that main setting, must also
 * be visible for the target channel. Input and output sides are checked by direction, Both checks
 * each, and any failure yields one fixed message.
 */
namespace EvveTra.Studio.Features.CopyPaste.PasteIssues
{
    using EvveTra.Studio.Core.Queries;
    using EvveTra.Studio.Features.CopyPaste.Models;
    using ChannelNode = EvveTra.Studio.Features.CopyPaste.Models.ChannelNode;
    using EvveTra.Studio.ViewModels;
    using EvveTra.Studio.Model;
    using System.Linq;

    public class CompatibleHardwareSettingsChannelOptionValidator : ChannelOptionValidatorBase
    {
        private readonly ProjectViewModel _project;
        private readonly ChannelNode _channelToPaste;
        private readonly IQueryExecutor _queryExecutor;

        public CompatibleHardwareSettingsChannelOptionValidator(ChannelNode channelToPaste, ProjectViewModel project, IQueryExecutor queryExecutor)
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

            var isValid = IsChannelValid(channel);
            if (isValid)
            {
                return new ValidationResult { IsValid = true };
            }

            // The message is a fixed text and does not say which side or which setting failed.
            return new ValidationResult { IsValid = false, ValidationMessage = "Hardware requirements not met" };
        }

        private bool IsChannelValid(ChannelViewModel channel)
        {
            // For Both, a failure on the input side returns before the output side is looked at.
            if (_channelToPaste.Direction == ChannelDirection.Input || _channelToPaste.Direction == ChannelDirection.Both)
            {
                if (_channelToPaste.InMainChannelSetting is not null)
                {
                    if (!channel.InMainChannelSettings.Any())
                    {
                        return false;
                    }

                    if (!channel.InMainChannelSettings.Select(x => x.Id).Contains(_channelToPaste.InMainChannelSetting.Id))
                    {
                        return false;
                    }
                }

                if (_channelToPaste.InChannelSetting is not null)
                {
                    // This lookup reads InMainChannelSetting.Id, so the copied channel must have a
                    // main setting whenever it has a channel setting; SingleOrDefault also throws
                    // if the target lists that id twice.
                    var matchingMainChannelSetting = channel.InMainChannelSettings.SingleOrDefault(x => x.Id == _channelToPaste.InMainChannelSetting.Id);
                    if (matchingMainChannelSetting is null)
                    {
                        return false;
                    }

                    var matchingChannelSetting = matchingMainChannelSetting.ChannelSettings.SingleOrDefault(x => x.Id == _channelToPaste.InChannelSetting.Id);
                    // A copied setting id that is absent under the matching main setting does not
                    // reject the target; only a setting that is present but whose visibility
                    // expression evaluates false for this channel does.
                    if (matchingChannelSetting is not null)
                    {
                        if (!matchingChannelSetting.EvaluateVisibilityExpression(channel))
                        {
                            return false;
                        }
                    }
                }
            }

            // The output side repeats the input checks using the Out settings.
            if (_channelToPaste.Direction == ChannelDirection.Output || _channelToPaste.Direction == ChannelDirection.Both)
            {
                if (_channelToPaste.OutMainChannelSetting is not null)
                {
                    if (!channel.OutMainChannelSettings.Any())
                    {
                        return false;
                    }

                    if (!channel.OutMainChannelSettings.Select(x => x.Id).Contains(_channelToPaste.OutMainChannelSetting.Id))
                    {
                        return false;
                    }
                }

                if (_channelToPaste.OutChannelSetting is not null)
                {
                    var matchingMainChannelSetting = channel.OutMainChannelSettings.SingleOrDefault(x => x.Id == _channelToPaste.OutMainChannelSetting.Id);
                    if (matchingMainChannelSetting is null)
                    {
                        return false;
                    }

                    var matchingChannelSetting = matchingMainChannelSetting.ChannelSettings.SingleOrDefault(x => x.Id == _channelToPaste.OutChannelSetting.Id);
                    if (matchingChannelSetting is not null)
                    {
                        if (!matchingChannelSetting.EvaluateVisibilityExpression(channel))
                        {
                            return false;
                        }
                    }
                }
            }

            // Reaching here means every applicable check passed, so a copied channel with no
            // settings on its checked sides is accepted.
            return true;
        }
    }
}
