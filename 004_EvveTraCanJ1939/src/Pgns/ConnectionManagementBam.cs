/*
 * Announces a broadcast multi-frame transfer: total size, frame count and the PGN being carried.
 * Size and PGN are written low byte first, and byte 4 is 255. SetData reads bytes 1 to 7 and skips
 * byte 4; GroupFunctionCode keeps its initializer.
 */
using EvveTra.Can.Messaging;

namespace EvveTra.Can.J1939.Pgns
{
    [ParameterGroup(typeof(J1939ConditionalParameterGroupTypeResolver), (int)ParameterGroupNumber.TransportProtocolConnectionManagement)]
    public sealed class ConnectionManagementBam : ConnectionManagementSubParameterGroupBase
    {
        public ConnectionManagement.GroupFunctionCode GroupFunctionCode = ConnectionManagement.GroupFunctionCode.BrodcastAnnounceMessage;
        public ushort TotalMessageSize { get; set; }
        public byte FrameCount { get; set; } = 0;
        public int PgnToSend { get; set; }

        /// <summary>
        /// The frame count rounds up to whole 7-byte frames: 20 bytes gives 2 remainder 6, so 3
        /// frames, and 14 bytes gives exactly 2. The casts keep only the low 16 bits of the size
        /// and the low 8 bits of the count.
        /// </summary>
        public static ConnectionManagementBam CreateFromPgnToTransfer(IParameterGroup pg)
        {
           int length = pg.GetData().Length; ;
           int numOfFrames = length / 7;

           int carry;
           if (length % 7 == 0) {
                carry = 0;
            } else {
                carry = 1;
           }

           int frameCount = numOfFrames + carry;

           return new ConnectionManagementBam {
               TotalMessageSize = (ushort)length,
               FrameCount = (byte)frameCount,
               PgnToSend = pg.Pgn,  // der skal overføres PGN'et
               DestinationAddress = J1939.GlobalAddress, // required
           };
        }

        public override byte[] GetData() => 
            new[] { (byte)GroupFunctionCode, (byte)TotalMessageSize, (byte)((TotalMessageSize >> 8)), FrameCount, (byte)255, (byte)PgnToSend, (byte)(PgnToSend >> 8), (byte)(PgnToSend >> 16) };

        public override IKeyValueCollection GetKeyValues()
        {
            var collection = new KeyValueCollection();
            collection.Add("GroupFunctionCode", GroupFunctionCode.ToString());
            collection.Add("TotalMessageSize", $"{TotalMessageSize}");
            collection.Add("FrameCount", $"{FrameCount}");
            collection.Add("PgnToSend", $"{PgnToSend}");
            return collection;
        }

        public override string GetName() => "BAM";

        public override void SetData(byte[] data)
        {
            TotalMessageSize = (ushort)(data[1] | (data[2] << 8));
            FrameCount = data[3];
            PgnToSend = (data[5]) | (data[6] << 8) | (data[7] << 16);
        }
    }
}
