/*
 * Converts the heartbeat parameter group between properties and an eight-byte payload. The payload
 * holds a 16-bit update interval, a sequence counter and one byte of three 2-bit status fields,
 * padded with 0xFF. The group is always broadcast to address 0xFF, and the field-number accessors
 * are not implemented.
 */
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup(ParameterGroupNumber.Heartbeat)]
    public class HeartbeatPg : J1939ParameterGroupBase
    {
        /// <summary>
        /// Update interval in milliseconds; UpdateRate exposes it in seconds, so 60 s is stored as
        /// about 60000, with the (int) cast truncating.
        /// </summary>
        private int _updateRate;

        public double UpdateRate {
            get { return _updateRate * 0.001;}
            set { _updateRate = (int)(value / 0.001);}
        }

        public byte SequenceCounter { get; set; }

        public byte Class1ControllerState { get; set; }

        public byte Class2ControllerState { get; set; }

        public byte EquipmentStatus { get; set; }

        public ulong NmeaReserved { get; set; } = 0xFFFFFFFFFFFFFFFF;

        public override bool IsSingleFrame => true;

        public override Priority DefaultPriority => Priority.Priority7;

        /// <summary>
        /// Always 0xFF; assignments are ignored.
        /// </summary>
        public override int DestinationAddress { get => 0xFF; set { } }

        /// <summary>
        /// Byte 3 forces its top two bits to 1, then holds EquipmentStatus in bits 4–5,
        /// Class2ControllerState in bits 2–3 and Class1ControllerState in bits 0–1. With 0, 2 and 1
        /// it becomes 0xC0 | 0x08 | 0x01 = 0xC9. Each status is masked to two bits so a larger
        /// value cannot spill into its neighbour.
        /// </summary>
        public override byte[] GetData() => new byte[]
        {
            (byte) _updateRate,
            (byte) (_updateRate >> 8),
            SequenceCounter,
            (byte) (0xC0 | ((EquipmentStatus & 0x03) << 4) | ((Class2ControllerState & 0x03) << 2) | (Class1ControllerState & 0x03)), 
            0xFF,0xFF,0xFF,0xFF
        };

        public override void SetData(byte[] data)
        {
            // Reads 16 bits unsigned, giving 0 to 65535 ms.
            _updateRate = (data[1] << 8) | data[0];
            SequenceCounter = data[2];
            Class1ControllerState = (byte)(data[3] & 0x03);
            Class2ControllerState = (byte)((data[3] >> 2) & 0x03);
            EquipmentStatus = (byte)((data[3] >> 4) & 0x03);
        }

        public override IKeyValueCollection GetKeyValues() => new KeyValueCollection
        {
            {nameof(UpdateRate), $"{UpdateRate}sec"},
            {nameof(SequenceCounter), $"{SequenceCounter}"},
            {nameof(Class1ControllerState), $"{Class1ControllerState}"},
            {nameof(Class2ControllerState), $"{Class2ControllerState}"},
            {nameof(EquipmentStatus), $"{EquipmentStatus}"}
        };

        public override string GetName() => "Heartbeat";

        public override int GetFieldSize(int fieldNumber) => throw new System.NotImplementedException();

        public override dynamic GetFieldValue(int fieldNumber) => throw new System.NotImplementedException();

        public override bool SetFieldValue(int fieldNumber, byte[] value) => throw new System.NotImplementedException();
    }
}
