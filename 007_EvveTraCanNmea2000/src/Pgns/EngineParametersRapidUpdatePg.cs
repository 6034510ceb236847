/*
 * Maps the rapid engine-parameters group to an 8-byte little-endian payload that fits one frame,
 * and back. Speed and boost are kept as raw scaled integers behind double properties, and only the
 * raw values go on the wire.
 */
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using System.Collections.Generic;

namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup((int)ParameterGroupNumber.EngineParametersRapidUpdate)]

    public class EngineParametersRapidUpdatePg : J1939ParameterGroupBase
    {

        private ushort _engineSpeed;
        private ushort _boostPressure;

        /// <summary>
        /// Gets or sets the engine instance.
        /// </summary>
        /// <value>
        /// The engine instance.
        /// </value>
        public byte EngineInstance { get; set; }

        /// <summary>
        /// Engine speed in RPM
        /// </summary>
        public double EngineSpeed
        {
            get { return _engineSpeed / 4.0; }
            // Speed is stored in quarter-rpm steps and the setter truncates: 1500.3 rpm becomes
            // raw 6001 and reads back as 1500.25.
            set { _engineSpeed = (ushort)(value * 4); }
        }

        /// <summary>
        /// Boost pressure is Pascal
        /// </summary>
        public double BoostPressure
        {
            get { return _boostPressure * 100; }
            // Boost is stored in 100 Pa steps, truncated on set.
            set { _boostPressure = (ushort)(value / 100); }
        }

        /// <summary>
        /// Indicates trim tab position with respect local features. 253 = Reserved by NMEA, 254=Error, 255 = Not available
        /// </summary>
        public byte TiltTrim { get; set; }

        /// <summary>
        /// Defaults to 0xFFFF and is round-tripped from bytes 6 and 7 rather than forced.
        /// </summary>
        public ushort NMEAReserverd { get; set; } = 0xFFFF;
        /// <summary>
        /// 255 is the J1939 global address, so the group is broadcast.
        /// </summary>
        public override int DestinationAddress
        {
            get { return 255; }
        }

        /// <summary>
        /// All eight bytes fit in a single CAN frame.
        /// </summary>
        public override bool IsSingleFrame
        {
            get { return true; }
        }


        public override Priority DefaultPriority
        {
            get { return Priority.MeasurementOrCommand; }
        }

        /// <summary>
        /// Byte offsets: 0 instance, 1–2 speed, 3–4 boost, 5 tilt/trim, 6–7 reserved. Multi-byte
        /// values are written low byte first.
        /// </summary>
        public override byte[] GetData()
        {
            return new[]
            {
                EngineInstance, (byte)_engineSpeed, (byte)(_engineSpeed >> 8), (byte)_boostPressure, (byte)(_boostPressure >> 8), TiltTrim, (byte)NMEAReserverd, (byte)(NMEAReserverd >> 8)
            };
        }

        /// <summary>
        /// Needs at least 8 bytes; the reads mirror the GetData offsets.
        /// </summary>
        public override void SetData(byte[] data)
        {
            EngineInstance = data[0];
            _engineSpeed = (ushort)((data[2] << 8) | data[1]);
            _boostPressure = (ushort)((data[4] << 8) | data[3]);
            TiltTrim = data[5];
            NMEAReserverd = (ushort)((data[7] << 8) | data[6]);
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection()
            {
                {"EngineInstance", string.Format("{0}",EngineInstance) },
                {"EngineSpeed",string.Format("{0}rmp",EngineSpeed) },
                {"BoostPressure",string.Format("{0}Pa",BoostPressure) },
                {"TiltTrim",string.Format("{0}%",TiltTrim) },
                {"NMEAReserverd",string.Format("{0}",NMEAReserverd) }
            };
        }

        public override string GetName()
        {
            return "Engine Parameters Rapid Update";
        }

        /// <summary>
        /// Names EngineInstance, the same key GetKeyValues uses, as the field that distinguishes
        /// instances.
        /// </summary>
        public override IEnumerable<string> GetInstanceIds()
        {
            return new List<string> { "EngineInstance" };
        }
    }
}
