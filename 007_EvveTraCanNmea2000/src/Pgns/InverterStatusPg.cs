/*
 * Converts the inverter status parameter group between properties and an eight-byte payload whose
 * last four bytes are fixed at 0xFF. The three instance bytes are copied as they are. Byte 3 packs
 * the operating state, the enable state and two reserved bits. The field-number accessors are not
 * implemented.
 */
using System;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.Inverter;
using EvveTra.Can.Nmea2000.Pgns.N2k.Charger;

namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup(ParameterGroupNumber.InverterStatus)]
    public class InverterStatusPg : J1939ParameterGroupBase
    {
        public override Priority DefaultPriority => Priority.Priority6;

        public override Boolean IsSingleFrame { get; }

        public byte InverterInstance { get; set; }

        public byte AcInstance { get; set; }

        public byte DcInstance { get; set; }

        /// <summary>
        /// Starts as DataNotAvailable, so an instance that has not been set or decoded reports that
        /// value instead of the enum's zero member.
        /// </summary>
        public OperatingStateInverter OperatingState { get; set; } = OperatingStateInverter.DataNotAvailable;

        public InverterStatusEnableDisable InverterEnableDisable { get; set; }

        public ChargeMode ChargeMode { get; set; }

        /// <summary>
        /// Only the low two bits are sent; the default 3 fills bits 6–7 of byte 3 with ones.
        /// </summary>
        public Byte NmeaReserved { get; set; } = 0x3;

        /// <summary>
        /// Byte 3 holds NmeaReserved in bits 6–7, InverterEnableDisable in bits 4–5 and
        /// OperatingState in bits 0–3. With reserved 3, enable 1 and state 2 it becomes 0xC0 | 0x10
        /// | 0x02 = 0xD2.
        /// </summary>
        public override byte[] GetData() => new byte[]
        {
            InverterInstance,
            AcInstance,
            DcInstance,
            (byte)(((NmeaReserved & 0x3) << 6) | (((byte) InverterEnableDisable & 0x3) << 4) | ((byte) OperatingState & 0xF)),
            0xFF,
            0xFF,
            0xFF,
            0xFF
        };

        public override void SetData(byte[] data)
        {
            InverterInstance = data[0];
            AcInstance = data[1];
            DcInstance = data[2];
            // Reverses the packing of byte 3; bytes 4–7 are not read.
            OperatingState = (OperatingStateInverter) (data[3] & 0xF);
            InverterEnableDisable = (InverterStatusEnableDisable) ((data[3] >> 4) & 0x3);
        }


        public override int GetFieldSize(int fieldNumber) => throw new NotImplementedException();

        public override dynamic GetFieldValue(int fieldNumber) => throw new NotImplementedException();

        public override bool SetFieldValue(int fieldNumber, byte[] value) => throw new NotImplementedException();

        public override IKeyValueCollection GetKeyValues() => new KeyValueCollection
        {
            {nameof(InverterInstance), $"{InverterInstance}"},
            {nameof(AcInstance), $"{AcInstance}"},
            {nameof(DcInstance), $"{DcInstance}"},
            {nameof(OperatingState), $"{OperatingState}"},
            {nameof(InverterEnableDisable), $"{InverterEnableDisable}"},
            {nameof(NmeaReserved), $"{NmeaReserved}"},
        };

        public override string GetName() => "Inverter Status";
    }
}
