namespace EvveTra.Can.Nmea2000.Handlers
{
    /// <summary>
    /// The 2-bit CAN controller states of the heartbeat: Error is "error active" (the controller
    /// takes part in the bus normally), Warning is "error passive".
    /// </summary>
    public static class HeartbeatControllerState
    {
        public const byte Error = 0;
        public const byte Warning = 1;
    }
}
