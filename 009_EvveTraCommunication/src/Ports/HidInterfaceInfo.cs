using EvveTra.Can.Hid;

namespace EvveTra.Communication.Ports
{
    /// <summary>
    /// An MCU or programming interface in USB-HID mode. The Id comes from the device's serial
    /// number (its path when it gives none), so the unit keeps its Id when it leaves for its
    /// bootloader and comes back on another path.
    /// </summary>
    public class HidInterfaceInfo : ICanInterfaceInfo
    {
        public HidInterfaceInfo(HidDeviceInfo deviceInfo)
        {
            DeviceInfo = deviceInfo;
        }

        public HidDeviceInfo DeviceInfo { get; private set; }

        public string Id
        {
            get
            {
                return $"Hid#{DeviceInfo.SerialNumber ?? DeviceInfo.Path}";
            }
        }

        public string Description
        {
            get
            {
                return $"{DeviceInfo.Product ?? DeviceInfo.Description} ({DeviceInfo.SerialNumber})";
            }
        }

        public bool Equals(ICanInterfaceInfo other)
        {
            return other != null && Id == other.Id;
        }
    }
}
