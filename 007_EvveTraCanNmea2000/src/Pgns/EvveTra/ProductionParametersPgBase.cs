namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    /// <summary>
    /// Base of the production parameter and calibration messages (EvveTra PGN 100700).
    /// </summary>
    public abstract class ProductionParametersPgBase : EvveTraGroupFunctionPgBase
    {
        public override int EvveTraPgn => 100700;
    }
}
