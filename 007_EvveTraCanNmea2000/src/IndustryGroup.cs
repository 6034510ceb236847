/*
 * Holds the industry group code for marine devices, value 4.
 */
namespace EvveTra.Can.Nmea2000
{
    public static class IndustryGroup
    {
        public const byte Marine = 4;
    }
}
