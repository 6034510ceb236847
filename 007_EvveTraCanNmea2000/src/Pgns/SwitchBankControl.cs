namespace EvveTra.Can.Nmea2000.Pgns
{
    public enum SwitchBankControl
    {
        Off,
        On,
        /// <summary>
        /// Not valid as a command value.
        /// </summary>
        Reserved, //do not use as a command
        NoAction
    }
}
