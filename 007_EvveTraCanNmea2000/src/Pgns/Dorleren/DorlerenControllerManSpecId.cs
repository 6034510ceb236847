namespace EvveTra.Can.Nmea2000.Pgns.Dorleren
{
    /// <summary>
    /// The manufacturer-specific ids in data bytes 2 and 3: the instruction ids of the MFD
    /// control messages.
    /// </summary>
    public enum DorlerenControllerManSpecId
    {
        MfdControllerApiKeysSupported = 2697,
        MfdControllerApiKeyStatus = 2698
    }
}
