namespace EvveTra.Can
{
    /// <summary>
    /// Used for the listing of Kvaser adpaters
    /// </summary>
    public class KvaserAdapterInfo
    {
        /// <summary>
        /// The Serial Number of the device
        /// </summary>
        public long SerialNumber { get; set; }
        /// <summary>
        /// The integer identifier of the channel
        /// </summary>
        public int ChannelId { get; set; }

        /// <summary>
        /// The name of the channel
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Creates a new instance of the KvaserAdapterInfo object
        /// </summary>
        /// <param name="channelId"></param>
        /// <param name="serialNumber"></param>
        /// <param name="name"></param>
        public KvaserAdapterInfo(
            int channelId,
            string name,
            long serialNumber)
        {
            // Each argument is stored unchanged with no checks, so a null name or a zero or
            // negative serial number or channel id is kept as given. The parameter order differs
            // from the property order, so callers must match the signature.
            ChannelId = channelId;
            Name = name;
            SerialNumber = serialNumber;
        }
    }
}
