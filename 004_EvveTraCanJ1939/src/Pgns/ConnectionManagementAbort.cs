/*
 * Abort message of the transport connection management group, naming the PGN whose transfer is
 * ended. Bytes 1 to 4 are sent as 0xFF. The PGN fills bytes 5 to 7, low byte first; for example,
 * 0x012345 is sent as 45 23 01. SetData reads only those three bytes.
 */
using EvveTra.Can.Messaging;

namespace EvveTra.Can.J1939.Pgns
{
    [ParameterGroup(typeof(J1939ConditionalParameterGroupTypeResolver), (int)ParameterGroupNumber.TransportProtocolConnectionManagement)]
    public sealed class ConnectionManagementAbort : ConnectionManagementSubParameterGroupBase
    {
        public ConnectionManagement.GroupFunctionCode GroupFunctionCode = ConnectionManagement.GroupFunctionCode.Abort;
        public int PgnToAbort { get; set; } = 0;

        public override byte[] GetData() =>
            new byte[]
            {
                (byte) GroupFunctionCode,
                0xFF,
                0xFF,
                0xFF,
                0xFF,
                (byte) (PgnToAbort & 0xFF),
                (byte) ((PgnToAbort >> 8) & 0xFF),
                (byte) ((PgnToAbort >> 16) & 0xFF)
            };

        public override void SetData(byte[] data)
        {
            PgnToAbort = (data[5]) | (data[6] << 8) | (data[7] << 16);
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var collection = new KeyValueCollection();
            collection.Add("GroupFunctionCode", GroupFunctionCode.ToString());
            collection.Add("PgnToAbort", $"{PgnToAbort}");
            return collection;
        }

        public override string GetName() => "Connection Management Abort";
    }
}
