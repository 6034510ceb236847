/*
 * Calibration parameter built by the factory for id 1. It reports 1050 and 1150 as the minimum and
 * maximum allowed values for its 16-bit value.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    public class ResistanceSplittingForShuntForMeasurePowerFeed : CalibrationDataReportParameter
    {
        public ResistanceSplittingForShuntForMeasurePowerFeed(byte id, ushort value)
            : base(id, value)
        { }

        /// <summary>
        /// Fixed bounds; the constructor does not check the value against them.
        /// </summary>
        public override ushort MinimumAllowedValue
        {
            get
            {
                return 1050;
            }
        }

        public override ushort MaximumAllowedValue
        {
            get
            {
                return 1150;
            }
        }

    }
}
