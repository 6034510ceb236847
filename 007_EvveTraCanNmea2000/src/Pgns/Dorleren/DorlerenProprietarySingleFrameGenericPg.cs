/*
 * Carries an arbitrary payload after the Dorleren header in a single-frame message on PGN 61184.
 * Whatever follows the header is kept as raw bytes in Data, so instructions without their own
 * class can still be sent, received and logged as hex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Infrastructure.Text;

namespace EvveTra.Can.Nmea2000.Pgns.Dorleren
{
    [ParameterGroup(typeof(DorlerenConditionalParameterGroupTypeResolver), 61184)]
    public class DorlerenProprietarySingleFrameGenericPg : DorlerenProprietaryPgBase
    {
        public byte[] Data { get; set; }

        public override bool IsSingleFrame => true;


        public override string GetName()
        {
            return "Dorleren IOP Single Frame - Generic";
        }

        /// <summary>
        /// BitConverter.GetBytes uses host byte order, so on a little-endian host 0x1234 becomes
        /// {0x34, 0x12}. Data is replaced and is two bytes long after this call.
        /// </summary>
        public void SetDataProperty(ushort data)
        {
            Data = BitConverter.GetBytes(data);
        }

        protected override IEnumerable<byte> ToBytes()
        {
            return  base.ToBytes().Concat(Data);
        }

        protected override int Populate(byte[] data)
        {
            int count= base.Populate(data);
            // Everything after the header is copied into Data: a 10-byte input whose header ends
            // at offset 8 gives a 2-byte Data. The method returns data.Length because the whole
            // input is consumed.
            Data = new byte[data.Length-count];
            Array.Copy(data, count, Data, 0,data.Length-count);
            return data.Length;
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var result = base.GetKeyValues();
            result.Add("Data", Data.ByteArrayToHexString(","));
            return result;
        }
    }
}
