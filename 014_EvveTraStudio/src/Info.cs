namespace EvveTra.Studio
{
    public static class Info
    {
        /// <summary>
        /// The ids of the properties every channel node carries in a project file and in the net
        /// list (the ids CreateNetListDataCommand gives them).
        /// </summary>
        public enum ComponentInfoId : uint
        {
            ChannelKind = 0,
            ChannelMainSetting = 1,
            ChannelSetting = 2,
            ChannelName = 3
        }
    }
}
