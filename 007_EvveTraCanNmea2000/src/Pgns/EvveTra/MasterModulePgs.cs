using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    /// <summary>
    /// The master module messages (EvveTra PGN 200001); their payload after the group function is
    /// kept in UnknownData.
    /// </summary>
    public abstract class MasterModulePgBase : EvveTraGroupFunctionPgBase
    {
        public override int EvveTraPgn => 200001;
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class MasterModuleRequestCapabilitiesPg : MasterModulePgBase
    {
        public MasterModuleRequestCapabilitiesPg()
        {
            // Request (4) and information (5) differ only by group function and read no fields of
            // their own.
            GroupFunction = 4;
        }

        public override string GetName() => "EvveTra Master Module: Request Capabilities";
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class MasterModuleCapabilitiesInformationPg : MasterModulePgBase
    {
        public MasterModuleCapabilitiesInformationPg()
        {
            GroupFunction = 5;
        }

        public override string GetName() => "EvveTra Master Module: Capabilities Information";
    }
}
