/*
 * Describes one channel of a Kvaser CAN device, identified by a string built from the device
 * description and the channel number.
 */
using EvveTra.Can;

namespace EvveTra.Communication.Ports
{
    public class KvaserInterfaceInfo : ICanInterfaceInfo
    {
        public string Id
        {
            get
            {
                return $"Kvaser#Desc:{DeviceDescription}-Ch:{ChannelNumber}";
            }
        }

        public string Description
        {
            get
            {
                return $"{DeviceDescription} ({ChannelNumber})";
            }
        }

        public int ChannelNumber { get; private set; }
        public string DeviceDescription { get; private set; }

        public KvaserInterfaceInfo(int channelNumber, string deviceDescription)
        {
            ChannelNumber = channelNumber;
            DeviceDescription = deviceDescription;
        }

        /// <summary>
        /// Equality rests on Id alone, so two objects with the same description and channel are
        /// equal. For example, description D on channel 1 gives the Id Kvaser#Desc:D-Ch:1.
        /// </summary>
        public bool Equals(ICanInterfaceInfo other)
        {
            return other != null && Id == other.Id;
        }
    }
}
