using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    /// <summary>
    /// One entry of a unit calibration data report: an id byte and a 16-bit value, in the byte
    /// order UnitCalibrationDataReportPg reads it.
    /// </summary>
    public abstract class CalibrationDataReportParameter
    {
        protected CalibrationDataReportParameter(byte id, ushort value)
        {
            Id = id;
            Value = value;
        }

        public byte Id { get; }

        public ushort Value { get; }

        public abstract ushort MinimumAllowedValue { get; }

        public abstract ushort MaximumAllowedValue { get; }

        public IEnumerable<byte> GetData()
        {
            return new[] { Id }.Concat(BitConverter.GetBytes(Value));
        }

        public IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection
            {
                { $"{GetType().Name} {nameof(Id)}", $"{Id}" },
                { $"{GetType().Name} {nameof(Value)}", $"{Value} ({MinimumAllowedValue}..{MaximumAllowedValue})" }
            };
        }
    }
}
