/*
 * Carries four text fields as one multi-frame payload. GetData joins Make, Model, SerialNumber and
 * UnitNumber with '*' and encodes the result as ASCII, and Populate decodes and splits that text
 * back in the same order, so the two methods must agree on field order.
 */
using EvveTra.Can.Messaging;
using System;
using System.Text;

namespace EvveTra.Can.Rv.Dgns
{
    [ParameterGroup(DataGroupNumber.ProductIdentification)]
    public class ProductIdentificationDg : DataGroupBase
    {
        public string Make { get; set; }

        public string Model { get; set; }

        public string SerialNumber { get; set; }

        public string UnitNumber { get; set; }

        public override bool IsSingleFrame
        {
            get { return false; }
        }

        public override byte[] GetData()
        {
            var strArr = new[] { Make, Model, SerialNumber, UnitNumber };
            // string.Join writes null fields as empty, so Make "A", Model "B", SerialNumber null
            // and UnitNumber "7" become "A*B**7". Non-ASCII characters are encoded as '?'.
            return Encoding.ASCII.GetBytes(string.Join("*", strArr));
        }

        protected override void Populate(byte[] data)
        {
            // A field that itself contains '*' adds a split point and shifts every later field,
            // and text with fewer than three separators makes the indexing below throw.
            var strArr = Encoding.ASCII.GetString(data).Split('*');
            Make = strArr[0];
            Model = strArr[1];
            SerialNumber = strArr[2];
            UnitNumber = strArr[3];
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection
            {
                { "Make", Make ?? "" },
                { "SerialNumber", SerialNumber ?? "" },
                { "UnitNumber", UnitNumber ?? "" }
            };
        }

        public override string GetName()
        {
            return "Product Identification";
        }
    }
}
