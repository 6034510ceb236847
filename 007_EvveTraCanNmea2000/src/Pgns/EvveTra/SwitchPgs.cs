using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    /// <summary>
    /// The switch status messages (EvveTra PGN 400001); their payload after the group function is
    /// kept in UnknownData.
    /// </summary>
    public abstract class SwitchStatusPgBase : EvveTraGroupFunctionPgBase
    {
        public override int EvveTraPgn => 400001;
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class SwitchStatusUpdatePg : SwitchStatusPgBase
    {
        public SwitchStatusUpdatePg()
        {
            GroupFunction = 1;
        }

        public override string GetName() => "EvveTra Switch: Status Update";
    }

    /// <summary>
    /// The switch control messages (EvveTra PGN 400002); their payload after the group function is
    /// kept in UnknownData.
    /// </summary>
    public abstract class SwitchControlPgBase : EvveTraGroupFunctionPgBase
    {
        public override int EvveTraPgn => 400002;
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class SwitchControlUpdatePg : SwitchControlPgBase
    {
        public SwitchControlUpdatePg()
        {
            GroupFunction = 2;
        }

        public override string GetName() => "EvveTra Switch: Control Update";
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class SwitchControlAcknowledgmentPg : SwitchControlPgBase
    {
        public SwitchControlAcknowledgmentPg()
        {
            GroupFunction = 0x10;
        }

        public override string GetName() => "EvveTra Switch: Control Acknowledgment";
    }
}
