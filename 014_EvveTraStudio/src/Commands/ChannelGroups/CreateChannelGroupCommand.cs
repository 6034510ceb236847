using System.Collections.ObjectModel;
using System.Linq;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Model;
using EvveTra.Studio.Models.FirmwareManager;
using GalaSoft.MvvmLight.Messaging;

namespace EvveTra.Studio.Commands.ChannelGroups
{
    /// <summary>
    /// Adds a channel group built from the create dialog's request to its unit type, after the
    /// groups already there, and tells the editor through the messenger.
    /// </summary>
    public class CreateChannelGroupCommand : Command
    {
        private readonly CreateChannelGroupRequest _request;
        private readonly IMessenger _messenger;

        public CreateChannelGroupCommand(CreateChannelGroupRequest request, IMessenger messenger)
        {
            _request = request;
            _messenger = messenger;
        }

        public override void Execute()
        {
            var unitType = _request.UnitType;
            var channelGroup = new ChannelGroup(unitType)
            {
                Name = _request.Name,
                NumberOfChannels = _request.NumberOfChannels,
                VisibilityExpression = _request.VisibilityExpression,
                Abbreviation = _request.Abbreviation,
                InChannel = _request.InChannel,
                OutChannel = _request.OutChannel,
                HardwareTypes = new ObservableCollection<HardwareType>(_request.HardwareTypes),
                SortOrderIndex = unitType.ChannelGroups.Select(cg => cg.SortOrderIndex).DefaultIfEmpty(-1).Max() + 1
            };

            unitType.ChannelGroups.Add(channelGroup);
            _messenger.Send(new ChannelGroupCreatedMessage { ChannelGroup = channelGroup });
        }
    }

    /// <summary>
    /// Sent after a channel group has been added to its unit type.
    /// </summary>
    public class ChannelGroupCreatedMessage
    {
        public ChannelGroup ChannelGroup { get; set; }
    }
}
