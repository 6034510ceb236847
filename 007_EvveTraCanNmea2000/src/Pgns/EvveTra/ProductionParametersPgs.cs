using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    /// <summary>
    /// These messages carry no fields of their own and are told apart only by group function: 1, 3,
    /// 5, 6, 7 and 0x10.
    /// </summary>
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class CalibratePg : ProductionParametersPgBase
    {
        public CalibratePg()
        {
            GroupFunction = 1;
        }

        public override string GetName() => "EvveTra Production Parameters: Calibrate";
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class ChannelCalibrationDataReportPg : ProductionParametersPgBase
    {
        public ChannelCalibrationDataReportPg()
        {
            GroupFunction = 3;
        }

        public override string GetName() => "EvveTra Production Parameters: Channel Calibration Data Report";
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class RequestCalibrationMeasurementsPg : ProductionParametersPgBase
    {
        public RequestCalibrationMeasurementsPg()
        {
            GroupFunction = 5;
        }

        public override string GetName() => "EvveTra Production Parameters: Request Calibration Measurements";
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class SelfTestPg : ProductionParametersPgBase
    {
        public SelfTestPg()
        {
            GroupFunction = 6;
        }

        public override string GetName() => "EvveTra Production Parameters: Self Test";
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class EnoceanWirelessButtonPressPg : ProductionParametersPgBase
    {
        public EnoceanWirelessButtonPressPg()
        {
            GroupFunction = 7;
        }

        public override string GetName() => "EvveTra Production Parameters: Enocean Wireless Button Press";
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class VerifyCalibrationMeasurementPg : ProductionParametersPgBase
    {
        public VerifyCalibrationMeasurementPg()
        {
            GroupFunction = 0x10;
        }

        public override string GetName() => "EvveTra Production Parameters: Verify Calibration Measurement";
    }
}
