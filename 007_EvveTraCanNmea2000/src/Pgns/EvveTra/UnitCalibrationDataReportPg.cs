/*
 * Decodes and encodes the unit calibration data report, group function 4 on PGN 126720. After the
 * base header come a module type byte, a total parameter count byte, and then 3-byte records of an
 * id byte and a 16-bit value. Each record is turned into a typed parameter through the factory.
 * Encoding writes the stored count and then each parameter's own bytes.
 */
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.ProductionParameters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public class UnitCalibrationDataReportPg : ProductionParametersPgBase
    {
        public ModuleType ModuleType { get; set; }

        public Byte TotalNumberOfParameters { get; set; }

        /// <summary>
        /// Populate only appends, so parsing twice into one instance accumulates parameters.
        /// </summary>
        public List<CalibrationDataReportParameter> Parameters { get; private set; } = new List<CalibrationDataReportParameter>();

        public UnitCalibrationDataReportPg()
            : base()
        {
            GroupFunction = 4;
        }

        protected override int Populate(byte[] data)
        {
            int position = base.Populate(data);

            this.ModuleType = (ModuleType)data[position];
            this.TotalNumberOfParameters = data[position + 1];

            int i = position + 2;
            // Stops at the declared count or when fewer than 3 bytes remain. For example, position
            // 3, length 10 and count 3 read a record at 5 (5 + 3 = 8 ≤ 10), then stop at 8 (11 >
            // 10): one parameter.
            for (int j = 0; j < TotalNumberOfParameters && i + 3 <= data.Length; j++)
            {
                byte id = data[i];

                // BitConverter uses the host byte order, which is little-endian on common hosts.
                var value = BitConverter.ToUInt16(data, i + 1);

                var parameter = UnitCalibrationDataReportParameterFactory.CreateParameter(id, value);

                this.Parameters.Add(parameter);

                i = i + 3;
            }

            return data.Length;
        }

        protected override IEnumerable<byte> ToBytes()
        {
            var data =
                base.ToBytes()
                    .Concat(new byte[] { (byte)ModuleType, TotalNumberOfParameters });

            foreach (var parameter in this.Parameters)
            {
                data = data.Concat(parameter.GetData());
            }

            return data;
        }
        
        public override IKeyValueCollection GetKeyValues()
        {
            var result = base.GetKeyValues();

            result.Add("ModuleType", String.Format("{0}", this.ModuleType));
            result.Add("TotalNumberOfParameters", String.Format("{0}", this.TotalNumberOfParameters));

            foreach (var parameter in this.Parameters)
            {
                // Each parameter's key values are merged into this collection.
                result.Add(parameter.GetKeyValues());
            }

            return result;
        }

        public override string GetName()
        {
            return "EvveTra Production Parameters: Unit Calibration Data Report";
        }
    }
}
