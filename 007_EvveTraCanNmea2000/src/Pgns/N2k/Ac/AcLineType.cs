namespace EvveTra.Can.Nmea2000.Pgns.N2k.Ac
{
    /// <summary>
    /// Line numbers are zero-based: Line1 is 0.
    /// </summary>
    public enum AcLineType : int
    {
        Line1 = 0,
        Line2 = 1,
        Line3 = 2,
        Reserved = 3
    }
}
