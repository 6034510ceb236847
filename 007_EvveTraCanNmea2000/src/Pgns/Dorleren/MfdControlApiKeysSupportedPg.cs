/*
 * Lists up to 50 supported key codes after the Dorleren header, with instruction id 2697, on PGN
 * 126720. The payload is a protocol version byte followed by each code as a little-endian 16-bit
 * value, 101 bytes in all.
 */
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.Dorleren
{    
    [ParameterGroup(typeof(DorlerenConditionalParameterGroupTypeResolver), 126720)]
    public class MfdControlApiKeysSupportedPg : DorlerenProprietaryPgBase
    {
        public override ushort InstructionId => 2697;

        public override bool IsSingleFrame => false;
        public byte ProtocolVersion { get; set; }
        public uint[] KeysSupported { get; } = new uint[50];
        
        public override string GetName()
        {
            return "Dorleren MFD Control API: Keys Supported";
        }
        protected override IEnumerable<byte> ToBytes()
        {
            var data = GetSubData();
            return base.ToBytes().Concat(data);
        }

        private byte[] GetSubData()
        {
            var data = new byte[1 + 50 * 2];
            data[0] = this.ProtocolVersion ;
            for (int i = 0; i < KeysSupported.Length; i++)
            {
             // Only the low 16 bits of each uint code are written; any higher bits are dropped.
             data[i * 2 + 1] = (byte)KeysSupported[i];
             data[i * 2 + 2] = (byte)(KeysSupported[i] >> 8);   
            }
            return data;
        }

        protected override int Populate(byte[] data)
        {
            var count = base.Populate(data);
            ProtocolVersion = data[count];
            count++;
            // Reads as many whole 2-byte pairs as remain, up to 50. An odd trailing byte is
            // ignored, and slots not read keep their old values. Example: bytes 0x34, 0x12 give
            // 0x1234 = 4660.
            for (int i = 0; i < ((data.Length - count) / 2) && i < KeysSupported.Length; i++)
            {
                KeysSupported[i] = (uint)(data[count + i*2+1] << 8) + data[count + i*2];       
            }
            return data.Length;
        }
        public override IKeyValueCollection GetKeyValues()
        {
            var result = base.GetKeyValues();
            result.Add("InstructionId", $"{InstructionId}");
            var index = 0;
            foreach (var keyCode in KeysSupported)
            {
                result.Add($"{nameof(KeysSupported)} {index}", $"{keyCode},");
                index++;
            }
            return result;
        }
    }
}
