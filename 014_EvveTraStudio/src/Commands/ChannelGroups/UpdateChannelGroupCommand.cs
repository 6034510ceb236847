using System.Linq;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Model;
using EvveTra.Studio.Models.FirmwareManager;
using GalaSoft.MvvmLight.Messaging;

namespace EvveTra.Studio.Commands.ChannelGroups
{
    /// <summary>
    /// Writes the edit dialog's request into the unit type's channel group with the request's id,
    /// and tells the editor through the messenger.
    /// </summary>
    public class UpdateChannelGroupCommand : Command
    {
        private readonly UpdateChannelGroupRequest _request;
        private readonly IMessenger _messenger;

        public UpdateChannelGroupCommand(UpdateChannelGroupRequest request, IMessenger messenger)
        {
            _request = request;
            _messenger = messenger;
        }

        public override void Execute()
        {
            var channelGroup = _request.UnitType.ChannelGroups.Single(cg => cg.Id == _request.ChannelGroupId);

            channelGroup.Name = _request.Name;
            channelGroup.NumberOfChannels = _request.NumberOfChannels;
            channelGroup.VisibilityExpression = _request.VisibilityExpression;
            channelGroup.Abbreviation = _request.Abbreviation;
            channelGroup.InChannel = _request.InChannel;
            channelGroup.OutChannel = _request.OutChannel;
            channelGroup.HardwareTypes = _request.HardwareTypes;
            channelGroup.SortOrderIndex = _request.SortOrderIndex;
            channelGroup.IsDefaultExpandedInProjectExplorer = _request.IsDefaultExpandedInProjectExplorer;

            _messenger.Send(new ChannelGroupUpdatedMessage { ChannelGroup = channelGroup });
        }
    }

    /// <summary>
    /// Sent after a channel group has been changed.
    /// </summary>
    public class ChannelGroupUpdatedMessage
    {
        public ChannelGroup ChannelGroup { get; set; }
    }
}
