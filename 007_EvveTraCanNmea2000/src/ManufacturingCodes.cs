namespace EvveTra.Can.Nmea2000
{
    /// <summary>
    /// A list of commonly used manufacturing codes 
    /// </summary>
    public class ManufacturingCodes
    {
        public const int RayMarine = 1851;
        public const int EvveTra = 304;
        public const int Dorleren = 229;
    }
}
