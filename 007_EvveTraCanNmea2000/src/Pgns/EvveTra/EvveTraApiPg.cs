/*
 * Single-frame EvveTra message on PGN 65280 carrying an instance byte and five user data bytes
 * after the base single-frame header. ToBytes and Populate use the same fixed order, so moving a
 * field in one needs the same change in the other.
 */
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 65280)]
    public class EvveTraApiPg : EvveTraProprietarySingleFramePgBase
    {
        public byte Instance { get; set; }
        public byte UserData1 { get; set; }
        public byte UserData2 { get; set; }
        public byte UserData3 { get; set; }
        public byte UserData4 { get; set; }
        public byte UserData5 { get; set; }


        /// <summary>
        /// Pgn is fixed at 65280, the same value given in the ParameterGroup attribute.
        /// </summary>
        public override int Pgn => 65280;


        protected override IEnumerable<byte> ToBytes()
        {
            // The six bytes follow the base header with no length byte or padding: if the base
            // header is n bytes, the payload ends at n + 6.
            List<byte> data = new List<byte>()
            {
                Instance,
                UserData1,
                UserData2,
                UserData3,
                UserData4,
                UserData5
            };
            return base.ToBytes().Concat(data);
        }

        protected override int Populate(byte[] data)
        {
            int count = base.Populate(data);
            Instance = data[count];
            UserData1 = data[count + 1];
            UserData2 = data[count + 2];
            UserData3 = data[count + 3];
            UserData4 = data[count + 4];
            UserData5 = data[count + 5];
            // Returns count + 6, the offset past the six bytes; any bytes beyond them are not
            // consumed.
            return count + 6;
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var result = base.GetKeyValues();
            result.Add(nameof(Instance),$"{Instance}" );
            result.Add(nameof(UserData1), $"{UserData1}");
            result.Add(nameof(UserData2),$"{UserData2}" );
            result.Add(nameof(UserData3), $"{UserData3}");
            result.Add(nameof(UserData4), $"{UserData4}");
            result.Add(nameof(UserData5), $"{UserData5}");
            return result;
        }

        public override string GetName()
        {
            return "EvveTra API";
        }
    }
}
