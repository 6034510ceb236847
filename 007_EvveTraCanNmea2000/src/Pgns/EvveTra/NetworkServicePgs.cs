using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    /// <summary>
    /// The network service messages (EvveTra PGN 100503); their payload after the group function is
    /// kept in UnknownData.
    /// </summary>
    public abstract class NetworkServicePgBase : EvveTraGroupFunctionPgBase
    {
        public override int EvveTraPgn => 100503;
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class NetworkServiceAvailablePg : NetworkServicePgBase
    {
        public NetworkServiceAvailablePg()
        {
            GroupFunction = 1;
        }

        public override string GetName() => "EvveTra Network Service: Available";
    }

    /// <summary>
    /// The DC module I/O control messages (EvveTra PGN 100500); their payload after the group
    /// function is kept in UnknownData.
    /// </summary>
    public abstract class DcModuleIoControlPgBase : EvveTraGroupFunctionPgBase
    {
        public override int EvveTraPgn => 100500;
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class DcModuleIoControlFunctionPg : DcModuleIoControlPgBase
    {
        public DcModuleIoControlFunctionPg()
        {
            GroupFunction = 1;
        }

        public override string GetName() => "EvveTra DC Module I/O Control: Function";
    }
}
