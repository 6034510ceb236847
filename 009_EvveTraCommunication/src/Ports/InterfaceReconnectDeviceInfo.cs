using EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading;

namespace EvveTra.Communication.Ports
{
    /// <summary>
    /// A unit whose program change may take the PC interface off the bus: its product code and
    /// the program it runs now.
    /// </summary>
    public class InterfaceReconnectDeviceInfo
    {
        public uint ProductCode { get; set; }

        public ProgramType CurrentProgram { get; set; }
    }
}
