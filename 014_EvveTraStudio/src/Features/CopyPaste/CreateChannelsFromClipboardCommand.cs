/*
 * Matches the channel nodes held in a clipboard schema against the channels of the current project
 * and gathers them for pasting into a schema designer. Each clipboard channel is looked up by its
 * guid and id through a ChannelQuery. A found channel gives its input or output node, which is
 * attached to the designer and recorded in three collections, while a channel that is not found
 * only raises a flag. Execute fills the collections first and then hands those same instances, not
 * copies, to the result.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Features.CopyPaste.Models;
using EvveTra.Studio.Queries;
using EvveTra.Studio.ViewModels;
using System;
using System.Collections.Generic;

namespace EvveTra.Studio.Features.CopyPaste
{
    public class CreateChannelsFromClipboardCommand : Command<CreateChannelsFromClipboardCommand.CreateChannelsResult>
    {
        private readonly List<ChannelNodeViewModel> _channels;
        /// <summary>
        /// Keyed by the clipboard node's own Id rather than by the channel id.
        /// </summary>
        private readonly Dictionary<Guid, ConnectableSchemaNodeViewModel> _nodesById;
        private readonly Dictionary<ConnectableSchemaNodeViewModel, ChannelNode> _clipboardChannelsByNode;
        private bool _missingChannelsFound;

        public ClipboardSchema ClipboardSchema { get; set; }

        public ProjectViewModel Project { get; set; }

        public SchemaDesignerViewModel SchemaDesigner { get; set; }

        public CreateChannelsFromClipboardCommand()
        {
            _channels = new List<ChannelNodeViewModel>();
            _nodesById = new Dictionary<Guid, ConnectableSchemaNodeViewModel>();
            _clipboardChannelsByNode = new Dictionary<ConnectableSchemaNodeViewModel, ChannelNode>();
        }

        public override void Execute()
        {
            CreateChannels();
            GetResult();
        }

        private void CreateChannels()
        {
            foreach (ChannelNode channel in ClipboardSchema.Channels)
            {
                ChannelViewModel foundChannel = GetChannel(channel.ChannelGuid, channel.ChannelId);
                if (foundChannel is null)
                {
                    // A missing channel is skipped rather than treated as an error, and callers
                    // learn of it only through MissingChannelsFound.
                    _missingChannelsFound = true;
                    continue;
                }
                // Any direction other than Input takes the output node.
                ChannelNodeViewModel channelNodeToAdd = channel.Direction==Model.ChannelDirection.Input? foundChannel.InChannelNode: foundChannel.OutChannelNode;
                
                channelNodeToAdd.Schema = SchemaDesigner;
                _channels.Add(channelNodeToAdd);
                // Dictionary.Add throws on a duplicate key, so two clipboard entries with the same
                // Id, or two that resolve to the same channel node, end the loop with an
                // exception.
                _nodesById.Add(channel.Id, channelNodeToAdd);
                _clipboardChannelsByNode.Add(channelNodeToAdd, channel);
            }
        }

        private ChannelViewModel GetChannel(Guid guid, uint channelId)
        {
            return Query<ChannelViewModel>(new ChannelQuery() { Id = channelId, Guid = guid, Project = Project } );
        }

        private void GetResult()
        {
            Result = new CreateChannelsResult()
            {
                CreatedChannels = _channels,
                NodesById = _nodesById,
                ClipboardChannelsByNode = _clipboardChannelsByNode,
                MissingChannelsFound = _missingChannelsFound
            };
        }

        public class CreateChannelsResult
        {
            /// <summary>
            /// These defaults stop an unfilled result from holding null collections.
            /// </summary>
            public CreateChannelsResult()
            {
                CreatedChannels = new ChannelNodeViewModel[0];
                NodesById = new Dictionary<Guid, ConnectableSchemaNodeViewModel>();
                ClipboardChannelsByNode = new Dictionary<ConnectableSchemaNodeViewModel, ChannelNode>();
            }
            
            public IEnumerable<ChannelNodeViewModel> CreatedChannels { get; set; }

            public Dictionary<Guid, ConnectableSchemaNodeViewModel> NodesById { get; set; }

            public Dictionary<ConnectableSchemaNodeViewModel, ChannelNode> ClipboardChannelsByNode { get; set; }

            public bool MissingChannelsFound { get; set; }
        }
    }
}
