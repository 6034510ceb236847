/*
 * End-of-message acknowledgement in the transport connection management group, carrying total
 * size, frame count and the received PGN. SetData reads bytes 1 to 3 and 5 to 7; byte 0 is not
 * read.
 */
using EvveTra.Can.Messaging;

namespace EvveTra.Can.J1939.Pgns
{
    [ParameterGroup(typeof(J1939ConditionalParameterGroupTypeResolver), (int)ParameterGroupNumber.TransportProtocolConnectionManagement)]
    public sealed class ConnectionManagementEom : ConnectionManagementSubParameterGroupBase
    {

        public ConnectionManagement.GroupFunctionCode GroupFunctionCode = ConnectionManagement.GroupFunctionCode.EndOfMessage;

        public ushort TotalMessageSize { get; set; }
        public byte FrameCount { get; set; } = 0;

        public int ReceivedPgn { get; set; }

        /// <summary>
        /// Addresses are swapped so the acknowledgement goes back to the sender. TotalMessageSize
        /// is not set here and stays 0 unless the caller assigns it.
        /// </summary>
        public static ConnectionManagementEom FromReceivedPg(IParameterGroup rts, byte frameCount)
        {
            return new ConnectionManagementEom
            {
                // byttes rundt 
                DestinationAddress = rts.SourceAddress,
                SourceAddress = rts.DestinationAddress, // required

                FrameCount = frameCount,
                ReceivedPgn = rts.Pgn,  // PGN as received
            };
        }

        /// <summary>
        /// Size goes low byte first, so 300 (0x012C) becomes 2C 01. Byte 4 is 0xFF, and the PGN
        /// fills bytes 5 to 7, low byte first.
        /// </summary>
        public override byte[] GetData() => 
            new byte[] { (byte)GroupFunctionCode, (byte)TotalMessageSize, (byte)((TotalMessageSize >> 8)), FrameCount, 0xFF, (byte)(ReceivedPgn & 0xFF), (byte)((ReceivedPgn >> 8) & 0xFF), (byte)((ReceivedPgn >> 16) & 0xFF) };

        public override IKeyValueCollection GetKeyValues()
        {
            var collection = new KeyValueCollection();
            collection.Add("GroupFunctionCode", GroupFunctionCode.ToString());
            collection.Add("TotalMessageSize", $"{TotalMessageSize}");
            collection.Add("ReceivedPgn", $"{ReceivedPgn}");
            return collection;
        }

        public override string GetName() => "EOM";

        public override void SetData(byte[] data)
        {
            TotalMessageSize = (ushort)(data[1] | (data[2] << 8));
            FrameCount = data[3];
            ReceivedPgn = (data[5] ) | (data[6] << 8 ) | (data[7] << 16);
        }
    }
}
