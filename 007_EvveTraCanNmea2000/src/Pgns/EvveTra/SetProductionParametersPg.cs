/*
 * Builds and parses the "set production parameters" message, group function 2, on PGN 126720,
 * which is resolved conditionally. The payload is the base header, then one count byte, then the
 * raw bytes of every production parameter concatenated. AddProductionParameter appends bytes in
 * call order but leaves ParameterCount unchanged, so callers set the count themselves.
 */
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.ProductionParameters;
using EvveTra.Infrastructure.Text;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class SetProductionParametersPg : ProductionParametersPgBase
    {
        public Byte ParameterCount { get; set; }

        public byte[] Data { get; set; }

        public SetProductionParametersPg()
            : base()
        {
            GroupFunction = 2;
            Data = new byte[0];
        }

        public void AddProductionParameter(ProductionParameter productionParameter)
        {
            // Concat plus ToArray makes a new array on each call, so parameters appear on the wire
            // in the order they were added.
            var data = this.Data.Concat(productionParameter.GetData());
            this.Data = data.ToArray();
        }

        protected override IEnumerable<byte> ToBytes()
        {
            var result =
                base.ToBytes()
                    .Concat(new byte[] { ParameterCount })
                    .Concat(Data);

            return result;
        }

        protected override int Populate(byte[] data)
        {
            int position = base.Populate(data);
            // Needs at least one byte after the base header; otherwise the index throws
            // IndexOutOfRangeException.
            this.ParameterCount = data[position];

            // Everything after the count byte is kept as-is. For example, if the base returns
            // position 4 and the message is 10 bytes, 10 - 5 = 5 bytes are copied.
            int bytesRemainingInMessage = data.Length - (position + 1);
            this.Data = new byte[bytesRemainingInMessage];
            Array.Copy(data, position + 1, this.Data, 0, bytesRemainingInMessage);

            // Reports the whole message as consumed.
            return data.Length;
        }
        
        public override IKeyValueCollection GetKeyValues()
        {
            var result = base.GetKeyValues();

            result.Add("ParameterCount", String.Format("{0}", this.ParameterCount));
            result.Add("Data", StringFormatting.ToHexString(this.Data));

            return result;
        }

        public override string GetName()
        {
            return "EvveTra Production Parameters: Set Production Parameters";
        }
    }
}
