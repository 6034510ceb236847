namespace EvveTra.Can.Nmea2000.Pgns
{
    /// <summary>
    /// Resolutions of the scaled NMEA 2000 fields.
    /// </summary>
    public static class PositionResolutions
    {
        public const double Resolution0Dot001 = 0.001;
        public const double Resolution0Dot0001 = 0.0001;
    }
}
