using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.NetworkControl;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    /// <summary>
    /// The network control messages (EvveTra PGN 200200), which switch the network between normal
    /// mode and the installation test mode.
    /// </summary>
    public abstract class NetworkControlPgBase : EvveTraGroupFunctionPgBase
    {
        public override int EvveTraPgn => 200200;
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class NetworkControlRequestModePg : NetworkControlPgBase
    {
        public NetworkControlRequestModePg()
        {
            // Request mode (1) and acknowledge (0x10) carry no fields beyond the base.
            GroupFunction = 1;
        }

        public override string GetName() => "EvveTra Network Control: Request Mode";
    }

    /// <summary>
    /// Commands the network mode: one mode byte.
    /// </summary>
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class NetworkControlModeChangePg : NetworkControlPgBase
    {
        public NetworkControlModeChangePg()
        {
            GroupFunction = 2;
        }

        public NetworkMode NetworkModeCommand { get; set; }

        protected override IEnumerable<byte> ToBytes()
        {
            // One byte: the mode enum cast to byte.
            return base.ToBytes().Concat(new[] { (byte)NetworkModeCommand });
        }

        protected override int Populate(byte[] data)
        {
            var count = base.Populate(data);
            // Cast without a check, so an undefined mode keeps its number.
            NetworkModeCommand = (NetworkMode)data[count];
            return count + 1;
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var result = base.GetKeyValues();
            result.Add(nameof(NetworkModeCommand), $"{NetworkModeCommand}");
            return result;
        }

        public override string GetName() => "EvveTra Network Control: Mode Change";
    }

    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class NetworkControlModeAcknowledgePg : NetworkControlPgBase
    {
        public NetworkControlModeAcknowledgePg()
        {
            GroupFunction = 0x10;
        }

        public override string GetName() => "EvveTra Network Control: Mode Acknowledge";
    }
}
