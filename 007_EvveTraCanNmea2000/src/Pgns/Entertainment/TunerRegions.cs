/*
 * Int-backed tuner region codes 0 to 6, one per world region, with no reserved or error values.
 */
namespace EvveTra.Can.Nmea2000.Pgns.Entertainment
{
    public enum TunerRegions : int
    {
        RegionUS = 0,
        RegionEurope = 1,
        RegionAsia = 2,
        RegionMiddleEast = 3,
        RegionLatinAmerika = 4,
        RegionAustraila = 5,
        RegionRussia = 6
    }
}
