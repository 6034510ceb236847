/*
 * Maps the dynamic engine-parameters group to a fixed 26-byte little-endian payload and back.
 * Scaled quantities live in private raw integer fields, and the public properties apply each
 * resolution and offset on read and write. GetData and SetData copy only the raw values, so
 * setting a property and then calling GetData sends exactly the truncated raw number. GetKeyValues
 * formats the scaled values with units, and GetInstanceIds names TransmissionInstance as the key
 * that tells instances apart.
 */
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using System.Collections.Generic;

namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup((int)ParameterGroupNumber.EngineParametersDynamic)]

    public class EngineParametersDynamicPg : J1939ParameterGroupBase
    {
        private ushort _oilPressure;
        private ushort _oilTemp;
        private ushort _engineTemp;
        /// <summary>
        /// These fields are signed: bytes 0x18, 0xFC read back as -1000, which is -10 V for the
        /// alternator or -0.1 for fuel rate.
        /// </summary>
        private short _alternatorPotential;
        private short _fuelRate;
        private ushort _engineCoolantPressure;
        private ushort _fuelPressure;

        /// <summary>
        /// Gets or sets the engine instance.
        /// </summary>
        /// <value>
        /// The engine instance.
        /// </value>
        public byte TransmissionInstance { get; set; }

        /// <summary>
        /// Oil pressure value as Pascal
        /// </summary>
        public double OilPressure
        {
            get { return _oilPressure * 100; }
            // Setting truncates to whole 100 Pa steps: 350050 Pa stores raw 3500 and reads back as
            // 350000.
            set { _oilPressure = (ushort)(value / 100); }
        }

        /// <summary>
        /// Gets or sets the oil temp.
        /// </summary>
        /// <value>
        /// The oil temp.
        /// </value>
        public double OilTemp
        {
            // Raw steps are 0.1 K, converted to Celsius by subtracting 273.15; raw 3631 reads as
            // about 89.95.
            get { return (_oilTemp * 0.1) - 273.15; }
            set { _oilTemp = (ushort)((value + 273.15) / 0.1); }
        }

        public double EngineTemp
        {
            // Engine temperature uses the finer 0.01 K step with the same Kelvin offset.
            get { return (_engineTemp * 0.01) - 273.15; }
            set { _engineTemp = (ushort)((value + 273.15) / 0.01); }
        }
        public double AlternatorPotential
        {
            get { return (_alternatorPotential * 0.01); }
            set { _alternatorPotential = (short)(value / 0.01); }
        }
        public double FuelRate
        {
            get { return (_fuelRate * 0.0001); }
            set { _fuelRate = (short)(value / 0.0001); }
        }
        public uint TotalEngineHours { get; set; }
        public double EngineCoolantPressure
        {
            get { return _engineCoolantPressure * 100; }
            set { _engineCoolantPressure = (ushort)(value / 100); }
        }
        public double FuelPressure
        {
            // Fuel pressure uses 1000 Pa steps, ten times coarser than oil and coolant pressure.
            get { return _fuelPressure * 1000; }
            set { _fuelPressure = (ushort)(value / 1000); }
        }
        /// <summary>
        /// Defaults to 255 and is written at byte 19. SetData never reads that byte, so it keeps
        /// whatever was set locally.
        /// </summary>
        public byte NotAvailable { get; set; } = 255;
        public ushort DiscreteStatus1 { get; set; }
        public ushort DiscreteStatus2 { get; set; }
        public byte PercentEngineLoad { get; set; }
        public byte PercentEngineTorque { get; set; }

        /// <summary>
        /// 255 is the J1939 global address, so the group is broadcast.
        /// </summary>
        public override int DestinationAddress
        {
            get { return 255; }
        }

        /// <summary>
        /// At 26 bytes, the payload cannot fit in one 8-byte CAN frame.
        /// </summary>
        public override bool IsSingleFrame
        {
            get { return false; }
        }

        public override Priority DefaultPriority
        {
            get { return Priority.MeasurementOrCommand; }
        }

        /// <summary>
        /// Byte offsets: 0 instance, 1–2 oil pressure, 3–4 oil temp, 5–6 engine temp, 7–8
        /// alternator, 9–10 fuel rate, 11–14 engine hours, 15–16 coolant pressure, 17–18 fuel
        /// pressure, 19 NotAvailable, 20–23 the two status words, 24 load, 25 torque. All
        /// multi-byte values are written low byte first.
        /// </summary>
        public override byte[] GetData()
        {
            return new[]
            {
                TransmissionInstance, (byte)_oilPressure,(byte)(_oilPressure >> 8),(byte)_oilTemp,(byte)(_oilTemp >> 8),(byte)_engineTemp,(byte)(_engineTemp >> 8),
                (byte)_alternatorPotential,(byte)(_alternatorPotential >> 8),(byte)_fuelRate,(byte)(_fuelRate >> 8),(byte)TotalEngineHours,(byte)(TotalEngineHours >> 8),(byte)(TotalEngineHours >> 16),(byte)(TotalEngineHours >> 24),
                (byte)_engineCoolantPressure, (byte)(_engineCoolantPressure >> 8), (byte)_fuelPressure,(byte)(_fuelPressure >> 8),NotAvailable,(byte)DiscreteStatus1,(byte)(DiscreteStatus1 >> 8),(byte)DiscreteStatus2,(byte)(DiscreteStatus2 >> 8),
                PercentEngineLoad,PercentEngineTorque
            };
        }

        /// <summary>
        /// Expects at least 26 bytes, read at the same offsets GetData writes.
        /// </summary>
        public override void SetData(byte[] data)
        {
            TransmissionInstance = data[0];
            _oilPressure = (ushort)((data[2] << 8) | data[1]);
            _oilTemp = (ushort)((data[4] << 8) | data[3]);
            _engineTemp = (ushort)((data[6] << 8) | data[5]);
            _alternatorPotential = (short)((data[8] << 8) | data[7]);
            _fuelRate = (short)((data[10] << 8) | data[9]);
            // The four bytes are assembled low byte first: 0x10, 0x0E, 0, 0 gives 3600, which
            // GetKeyValues shows as seconds.
            TotalEngineHours = (uint)(data[14] << 24 | data[13] << 16 | data[12] << 8 | data[11]);
            _engineCoolantPressure = (ushort)((data[16] << 8) | data[15]);
            _fuelPressure = (ushort)((data[18] << 8) | data[17]);
            DiscreteStatus1 = (ushort)((data[21] << 8) | data[20]);
            DiscreteStatus2 = (ushort)((data[23] << 8) | data[22]);
            PercentEngineLoad = data[24];
            PercentEngineTorque = data[25];
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection()
            {
                {"TransmissionInstance",string.Format("{0}",TransmissionInstance) },
                {"OilPressure",string.Format("{0}Pa",OilPressure) },
                {"OilTemp",string.Format("{0}C",OilTemp) },
                {"EngineTemp",string.Format("{0}C",EngineTemp) },
                {"AlternatorPotential",string.Format("{0}V",AlternatorPotential) },
                {"FuelRate",string.Format("{0}cu-m/hr",FuelRate) },
                {"TotalEngineHours",string.Format("{0}s",TotalEngineHours) },
                {"EngineCoolantPressure",string.Format("{0}Pa",EngineCoolantPressure) },
                {"FuelPressure",string.Format("{0}Pa",FuelPressure) },
                {"DiscreteStatus1",string.Format("{0}",DiscreteStatus1) },
                {"DiscreteStatus2",string.Format("{0}",DiscreteStatus2) },
                {"PercentEngineLoad",string.Format("{0}%",PercentEngineLoad) },
                {"PercentEngineTorque",string.Format("{0}%",PercentEngineTorque) }
            };
        }

        public override string GetName()
        {
            return "Engine Parameters, Dynamic";
        }

        /// <summary>
        /// The returned name matches the GetKeyValues key, so the instance value can be looked up
        /// by it.
        /// </summary>
        public override IEnumerable<string> GetInstanceIds()
        {
            return new List<string> { "TransmissionInstance" };
        }

    }
}
