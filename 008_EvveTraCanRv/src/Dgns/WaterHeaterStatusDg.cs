/*
 * Holds the water heater payload as an opaque byte array without decoding any fields. Populate
 * stores a copy of the incoming bytes, while GetData returns the stored array itself, so changes
 * to the returned array change the object's data.
 */
using System;
using EvveTra.Can.Messaging;
using EvveTra.Can.J1939;
using EvveTra.Infrastructure.Text;

namespace EvveTra.Can.Rv.Dgns
{
    [ParameterGroup(DataGroupNumber.WaterHeaterStatus)]
    public class WaterHeaterStatusDg : DataGroupBase
    {
        public byte[] Data { get; set; }

        public override bool IsSingleFrame
        {
            get { return true; }
        }

        public override byte[] GetData()
        {
            return Data;
        }

        protected override void Populate(byte[] data)
        {
            Data = new byte[data.Length];
            Array.Copy(data, 0, Data, 0, data.Length);
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection
            {
                { "Data", StringFormatting.ByteArrayToHexString(Data, ",") }
            };
        }

        public override string GetName()
        {
            return "Water Heater Status";
        }
    }
}
