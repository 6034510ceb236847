namespace EvveTra.Communication.Ports
{
    /// <summary>
    /// An MCUv2 or programming interface v2 on a serial (COM) port, known by the port's name.
    /// </summary>
    public class ComInterfaceInfo : ICanInterfaceInfo
    {
        public ComInterfaceInfo(string portName)
        {
            PortName = portName;
        }

        public string PortName { get; private set; }

        public string Id
        {
            get
            {
                return $"Com#{PortName}";
            }
        }

        public string Description
        {
            get
            {
                return PortName;
            }
        }

        public bool Equals(ICanInterfaceInfo other)
        {
            return other != null && Id == other.Id;
        }
    }
}
