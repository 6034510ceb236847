namespace EvveTra.Can.Nmea2000.Pgns.Dorleren
{
    public enum FastPacketManufacturerCode
    {
        /// <summary>
        /// Bound to ManufacturingCodes, so the two values cannot drift apart.
        /// </summary>
        Dorleren = ManufacturingCodes.Dorleren
    }
}
