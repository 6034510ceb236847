/*
 * Clear-to-send reply in the transport connection management group: how many frames may be sent,
 * the next frame number and the PGN being received. FromRts builds it from a received RTS, and
 * SetData reads bytes 1, 2 and 5 to 7.
 */
using EvveTra.Can.Messaging;

namespace EvveTra.Can.J1939.Pgns
{
    [ParameterGroup(typeof(J1939ConditionalParameterGroupTypeResolver), (int)ParameterGroupNumber.TransportProtocolConnectionManagement)]
    public sealed class ConnectionManagementCts : ConnectionManagementSubParameterGroupBase
    {
        public ConnectionManagement.GroupFunctionCode GroupFunctionCode = ConnectionManagement.GroupFunctionCode.ClearToSend;
        public byte MaxFrameCount { get; set; }

        public byte NextFrameNumber { get; set; } = 1; 

        /// <summary>
        /// the number of the PG to be sent
        /// </summary>
        public int PgnToReceive { get; set; }

        /// <summary>
        /// Source and destination are swapped so the reply goes back to the RTS sender. Taking
        /// MaxFrameCount from the RTS frame count lets every announced frame come in one burst,
        /// starting at frame 1.
        /// </summary>
        public static ConnectionManagementCts FromRts(ConnectionManagementRts rts)
        {
            return new ConnectionManagementCts
            {
                 DestinationAddress = rts.SourceAddress,
                 SourceAddress = rts.DestinationAddress, // required
                 MaxFrameCount = rts.FrameCount,
                 PgnToReceive = rts.PgnToSend, // required

            };
        }
        /// <summary>
        /// Layout: function code, max frames, next frame, two 0xFF bytes, then the PGN low byte
        /// first.
        /// </summary>
        public override byte[] GetData() =>
             new byte[] { (byte)GroupFunctionCode, MaxFrameCount, NextFrameNumber, 0xFF, 0xFF, (byte)(PgnToReceive & 0xFF), (byte)((PgnToReceive >> 8) & 0xFF), (byte)((PgnToReceive >> 16) & 0xFF) };

        public override IKeyValueCollection GetKeyValues()
        {
            var collection = new KeyValueCollection();
            collection.Add("GroupFunctionCode", GroupFunctionCode.ToString());
            collection.Add("MaxFrameCount", $"{MaxFrameCount}");
            collection.Add("PgnToReceive", $"{PgnToReceive}");
            return collection;
        }

        public override string GetName() => "CTS";

        public override void SetData(byte[] data)
        {
            MaxFrameCount = data[1];
            NextFrameNumber = data[2];
            PgnToReceive = (data[5]) | (data[6] << 8) | (data[7] << 16);
        }

    }
}
