using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    /// <summary>
    /// The storage transfer messages (EvveTra PGN 200002); their payload after the group function
    /// is kept in UnknownData.
    /// </summary>
    public abstract class StoragePgBase : EvveTraGroupFunctionPgBase
    {
        /// <summary>
        /// Every storage message shares this EvveTra PGN. Only the group function set in each
        /// constructor tells them apart.
        /// </summary>
        public override int EvveTraPgn => 200002;
    }

    /// <summary>
    /// All storage messages travel in PGN 126720. The resolver named here is given that PGN for
    /// each of these classes.
    /// </summary>
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class StorageTransferSetupPg : StoragePgBase
    {
        public StorageTransferSetupPg()
        {
            // Set in the constructor, so every new instance of this class carries group function 1
            // without further setup.
            GroupFunction = 1;
        }

        public override string GetName() => "EvveTra Storage: Transfer Setup";
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class StorageTransferPg : StoragePgBase
    {
        public StorageTransferPg()
        {
            GroupFunction = 2;
        }

        public override string GetName() => "EvveTra Storage: Transfer";
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class StorageTransferCompletePg : StoragePgBase
    {
        public StorageTransferCompletePg()
        {
            GroupFunction = 3;
        }

        public override string GetName() => "EvveTra Storage: Transfer Complete";
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class StorageAcknowledgementPg : StoragePgBase
    {
        public StorageAcknowledgementPg()
        {
            // The request/acknowledge messages use group functions 0x10 and up. The transfer
            // sequence uses 1 to 3.
            GroupFunction = 0x10;
        }

        public override string GetName() => "EvveTra Storage: Acknowledgement";
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class StorageRequestReadPg : StoragePgBase
    {
        public StorageRequestReadPg()
        {
            GroupFunction = 0x11;
        }

        public override string GetName() => "EvveTra Storage: Request Read";
    }
}
