/*
 * Models the transport-protocol Request To Send message on PGN 60416 as an 8-byte frame. The
 * attribute's conditional resolver picks this type when byte 0 of an incoming frame holds the
 * RequestToSend code. GetData and SetData pack and unpack the multi-byte fields low byte first.
 */
using EvveTra.Can.J1939.Pgns.ConnectionManagement;
using EvveTra.Can.Messaging;


namespace EvveTra.Can.J1939.Pgns
{
    [ParameterGroup(typeof(J1939ConditionalParameterGroupTypeResolver), 60416)]
    public sealed class ConnectionManagementRts : ConnectionManagementSubParameterGroupBase
    {
        /// <summary>
        /// Written as byte 0 by GetData; this is the byte the resolver checks when it chooses this
        /// type.
        /// </summary>
        public GroupFunctionCode GroupFunctionCode = GroupFunctionCode.RequestToSend;
        public ushort TotalMessageSize { get; set; }
        public byte FrameCount { get; set; }
        public byte MaxFrameCount { get; set; } = 0xff;
        public int PgnToSend { get; set; }

        public override byte[] GetData()
        {
            // Example: TotalMessageSize 300 (0x012C) gives bytes 1-2 as 0x2C, 0x01, and PgnToSend
            // 65240 (0xFED8) gives bytes 5-7 as 0xD8, 0xFE, 0x00. Bits of PgnToSend above the 24th
            // are dropped.
            return new byte[]
            {
                (byte)GroupFunctionCode,
                (byte)TotalMessageSize,
                (byte)(TotalMessageSize >> 8),
                FrameCount,
                MaxFrameCount,
                (byte)(PgnToSend & 0xff),
                (byte)((PgnToSend >> 8) & 0xff),
                (byte)((PgnToSend >> 16) & 0xff),
            };
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var keyValues = new KeyValueCollection();
            keyValues.Add("GroupFunctionCode", GroupFunctionCode.ToString());
            keyValues.Add("TotalMessageSize", $"{TotalMessageSize}");
            keyValues.Add("FrameCount", $"{FrameCount}");
            keyValues.Add("MaxFrameCount", $"{MaxFrameCount}");
            keyValues.Add("PgnToSend", $"{PgnToSend}");

            return keyValues;
        }

        public override string GetName()
        {
            return "RTS";
        }

        public override void SetData(byte[] data)
        {
            // Byte 0 is not read back, so GroupFunctionCode keeps its RequestToSend initial value.
            // Data shorter than 8 bytes throws IndexOutOfRangeException.
            TotalMessageSize = (ushort)(data[1] | (data[2] << 8));
            FrameCount = data[3];
            MaxFrameCount = data[4];
            PgnToSend = data[5] | (data[6] << 8) | (data[7] << 16);
        }
    }
}
