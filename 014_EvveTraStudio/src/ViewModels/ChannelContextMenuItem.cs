using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.ViewModels
{
    /// <summary>
    /// Object containing the data necessary to create the menu entries for a ChannelNode's
    /// PresetSettings's
    /// </summary>
    public class ChannelContextMenuItem
    {
        /// <summary>
        /// Header value for the ChannelSetting
        /// </summary>
        public string HeaderText =>
            ChannelSettingGroup?.CurrentCultureName
            ?? (ChannelNode.Direction == ChannelDirection.Output
                ? CommonRes.OutChannel
                : CommonRes.InChannel);

        /// <summary>
        /// ChannelNode of the ChannelSetting
        /// </summary>
        public ChannelNodeViewModel ChannelNode { get; }

        /// <summary>
        /// ChannelSetting that contains the relevant Setting
        /// </summary>
        public ChannelSettingGroup ChannelSettingGroup { get; }


        /// <summary>
        /// Create a new menu entry
        /// </summary>
        /// <param name="channelNode">ChannelNode of the ChannelSetting</param>
        /// <param name="channelSettingGroup">ChannelSetting that contains the relevant Setting</param>
        public ChannelContextMenuItem(
            ChannelNodeViewModel channelNode,
            ChannelSettingGroup channelSettingGroup)
        {
            // The header falls back to the channel direction only when no setting group is given,
            // so a null group is allowed here, but a null node then fails when the header is read.
            ChannelNode = channelNode;
            // When set, this group's culture name is the header, and the channel direction is
            // ignored.
            ChannelSettingGroup = channelSettingGroup;
        }
    }
}
