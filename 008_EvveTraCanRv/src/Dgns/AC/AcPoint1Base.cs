/*
 * Shared base for single-frame AC point messages. Voltage, current and frequency are kept as raw
 * 16-bit wire counts and shown as scaled doubles. Each subclass packs and unpacks its own byte 0
 * through GetInstancesData and PopulateInstances. GetData and Populate share one layout: byte 0
 * holds the instances, bytes 1–6 hold the three counts low byte first, and byte 7 is 0xFF.
 */
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Rv.Dgns.AC
{
    public abstract class AcPoint1Base : DataGroupBase
    {
        public byte Instance { get; set; }
        public byte Line { get; set; }
        public byte InOut { get; set; }
        /// <summary>
        /// One count is 0.05 V, so a count of 2400 reads as 120 V; the setter divides and casts, so
        /// fractions are truncated.
        /// </summary>
        public double RMSvoltage { get { return _rmsVoltage * .05; } set { _rmsVoltage = (ushort)(value / .05); } }
        /// <summary>
        /// The raw count is offset by 32000 so that negative currents fit. A count of 32100 reads
        /// as (100) * 0.05 = 5 A, and setting -5 A stores 31900.
        /// </summary>
        public double RMScurrent { get { return (_rmsCurrent - 32000) * .05; } set { _rmsCurrent = (ushort)(value / .05 + 32000); } }
        /// <summary>
        /// One count is 1/128 Hz, so 60 Hz is stored as 7680, which is 0x1E00 on the wire.
        /// </summary>
        public double Frequency { get { return _frequency / 128d; } set { _frequency = (ushort)(value * 128);  } }

        private ushort _rmsVoltage;
        private ushort _rmsCurrent;
        private ushort _frequency;

        protected abstract void PopulateInstances(byte data);
        protected abstract byte GetInstancesData();

        public override bool IsSingleFrame { get { return true; } }

        public override byte[] GetData()
        {
            return new[] { GetInstancesData(),
                (byte)_rmsVoltage, (byte)(_rmsVoltage >> 8),
                (byte)(_rmsCurrent), (byte)(_rmsCurrent >> 8),
                (byte)_frequency, (byte)(_frequency >> 8),
                (byte)0xff};
        }

        /// <summary>
        /// The input needs at least 7 bytes; byte 7 is not read.
        /// </summary>
        protected override void Populate(byte[] data)
        {
            PopulateInstances(data[0]);
            _rmsVoltage = (ushort)(data[1] + (data[2] << 8));
            _rmsCurrent = (ushort)(data[3] + (data[4] << 8));
            _frequency = (ushort)(data[5] + (data[6] << 8));
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection
            {
                {"Instance", $"{Instance}"},
                {"Line", $"{Line}"},
                {"InOut", $"{InOut}"},
                {"RMSvoltage", $"{RMSvoltage}"},
                {"RMScurrent", $"{RMScurrent}"},
                {"Frequency", $"{Frequency}"}
            };
        }
    }
}
