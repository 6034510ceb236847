/*
 * Describes a paste issue for a channel, formatting a resource string with the channel node's
 * name, unit and optional group; the other behavior comes from ChannelSelectionIssue.
 */
using EvveTra.Studio.Features.CopyPaste.Models;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.Features.CopyPaste.PasteIssues {
    public class MissingChannelIssue : ChannelSelectionIssue {

        /// <summary>
        /// An empty or null group name gives an empty third argument, so no suffix appears; group
        /// "Main" gives " - Main".
        /// </summary>
        public override string Description => string.Format(
            ResolvePasteIssuesDialogRes.MissingChannelIssue_DescriptionFormat, 
            ChannelNode.ChannelName, 
            ChannelNode.UnitName,
            (!string.IsNullOrEmpty(ChannelNode.ChannelGroupName) ? " - " + ChannelNode.ChannelGroupName : "")
            );

        public MissingChannelIssue() : base() {
        }

        public MissingChannelIssue(ChannelNode channelNode, ClipboardSchema schema, ProjectViewModel project) : base(channelNode, schema, project)
        {
        }
    }
}
