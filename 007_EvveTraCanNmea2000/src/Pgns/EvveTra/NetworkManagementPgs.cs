using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    /// <summary>
    /// The network management messages (EvveTra PGN 400000); their payload after the group function
    /// is kept in UnknownData.
    /// </summary>
    public abstract class NetworkManagementPgBase : EvveTraGroupFunctionPgBase
    {
        public override int EvveTraPgn => 400000;
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class NetworkManagementServiceAvaliablePg : NetworkManagementPgBase
    {
        public NetworkManagementServiceAvaliablePg()
        {
            // Service available (1) and request synchronization (2) differ only by group function
            // and read no fields of their own.
            GroupFunction = 1;
        }

        public override string GetName() => "EvveTra Network Management: Service Available";
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class NetworkManagementRequestSyncronizationPg : NetworkManagementPgBase
    {
        public NetworkManagementRequestSyncronizationPg()
        {
            GroupFunction = 2;
        }

        public override string GetName() => "EvveTra Network Management: Request Synchronization";
    }
}
