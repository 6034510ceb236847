/*
 * Fallback for any id the factory does not recognise. It reports a minimum of 1 above a maximum of
 * 0, so no value lies inside both bounds.
 */
namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    public class UnknownUnitCalibrationParameter : CalibrationDataReportParameter
    {
        public UnknownUnitCalibrationParameter(byte id, ushort value)
            : base(id, value)
        {

        }

        public override ushort MinimumAllowedValue
        {
            get
            {
                return 1;
            }
        }

        public override ushort MaximumAllowedValue
        {
            get
            {
                return 0;
            }
        }
    }
}
