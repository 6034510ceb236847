/*
 * Encodes and decodes the AC output status parameter group, using the same layout as the input
 * status group: an instance byte, a line-count byte, then one 18-byte AcLine per line. GetData
 * appends each line's bytes after the header in list order. SetData rebuilds Lines by chaining the
 * offset each AcLine returns. GetKeyValues merges the header with every line's pairs, and the
 * attribute carries PgnValue 127504.
 */
using System;
using System.Collections.Generic;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup(PgnValue)]
    public class AcOutputStatusPg : J1939ParameterGroupBase
    {
        public const int PgnValue = 127504;

        public byte AcInstance { get; set; }
        public byte NumberOfLines { get; set; }
        /// <summary>
        /// Getter-only with nothing assigning it, so it reports false, in line with 127504 being
        /// listed as multi frame.
        /// </summary>
        public override bool IsSingleFrame { get; }

        public override byte[] GetData()
        {
            // The count byte comes from NumberOfLines rather than Lines.Count, so the two must
            // agree for the output to decode back to the same lines.
            var r = new List<byte>();
            r.Add(AcInstance);
            r.Add(NumberOfLines);
            foreach (var acLine in Lines)
            {
                r.AddRange(acLine.GetData());
            }

            return r.ToArray();
        }

        /// <summary>
        /// The line count comes from byte 1. Data must hold 2 + NumberOfLines * 18 bytes. The list
        /// is cleared first so that repeated decoding does not append lines.
        /// </summary>
        public override void SetData(byte[] data)
        {
            Lines.Clear();
            AcInstance = data[0];
            NumberOfLines = data[1];
            var ix = 2;
            for (int i = 0; i < NumberOfLines; i++)
            {
                var line = new AcLine();
                // Each call returns the offset after its 18-byte record, so lines start at 2, 20,
                // 38 and so on.
                ix = line.SetData(data, ix);
                Lines.Add(line);
            }
        }

        public List<AcLine> Lines = new List<AcLine>();

        public override int GetFieldSize(int fieldNumber)
        {
            throw new NotImplementedException();
        }

        public override object GetFieldValue(int fieldNumber)
        {
            throw new NotImplementedException();
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var r = new KeyValueCollection()
            {
                {"AcInstance", $"{AcInstance}"},
                {"NumberOfLines", $"{NumberOfLines}"}
            };
            // Every line repeats the same key names, so the resulting collection holds each line
            // key once per line.
            foreach (var line in Lines)
            {
                foreach (var kv in line.GetKeyValues())
                {
                    r.Add(kv.Key, kv.Value);
                }
            }

            return r;
        }

        public override bool SetFieldValue(int fieldNumber, byte[] value)
        {
            throw new NotImplementedException();
        }

        public override string GetName()
        {
            return "Ac Output Status (Deprecated)";
        }

        public override Priority DefaultPriority { get; } = Priority.Lower;
    }
}
