using EvveTra.Studio.Features.CopyPaste.Models;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.Features.CopyPaste.PasteIssues
{
    public class ChannelAlreadyPlacedIssue : ChannelSelectionIssue
    {
        /// <summary>
        /// A group name, when set, is appended as " - " plus the name; a null or empty group adds
        /// nothing.
        /// </summary>
        public override string Description => string.Format(
            ResolvePasteIssuesDialogRes.ChannelAlreadyPlacedIssue_DescriptionFormat,
            ChannelNode.ChannelName,
            ChannelNode.UnitName,
            (!string.IsNullOrEmpty(ChannelNode.ChannelGroupName) ? " - " + ChannelNode.ChannelGroupName : ""));

        public ChannelAlreadyPlacedIssue()
        {
        }

        public ChannelAlreadyPlacedIssue(ChannelNode channelNode, ClipboardSchema schema, ProjectViewModel project) : base(channelNode, schema, project)
        {
        }
    }
}
