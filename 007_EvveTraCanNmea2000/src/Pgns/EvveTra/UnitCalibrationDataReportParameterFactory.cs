/*
 * Maps a calibration parameter id to its type. Id 1 gets the resistance-splitting parameter, and
 * any other id gets the unknown parameter; the value is passed on unchanged.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    public static class UnitCalibrationDataReportParameterFactory
    {
        public static CalibrationDataReportParameter CreateParameter(byte id, ushort value)
        {
            switch (id)
            {
                case 1:
                    return new ResistanceSplittingForShuntForMeasurePowerFeed(id, value);
                default:
                    return new UnknownUnitCalibrationParameter(id, value);
            }
        }
    }
}
