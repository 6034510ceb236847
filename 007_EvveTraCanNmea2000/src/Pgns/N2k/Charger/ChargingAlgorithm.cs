/*
 * Charging algorithm codes 0 to 3; 14 marks error and 15 data not available.
 */
namespace EvveTra.Can.Nmea2000.Pgns.N2k.Charger
{
    public enum ChargingAlgorithm : int
    {
        Trickle = 0,
        CVCC = 1,
        TwoStageNoFloat = 2,
        ThreeStage = 3,
        Error = 14,
        DataNotAvailable = 15
    }
}
