/*
 * Encodes the pressed state of 50 keys as a 10-byte bitmap after the Dorleren header, with
 * instruction id 2698. There are two variants with the same layout: one on PGN 126720 sent as a
 * multi-frame message, and one on PGN 61184 sent as a single frame. Populate lets the base read
 * the header and then unpacks bits into KeyState. ToBytes packs KeyState and appends it after the
 * base header.
 */
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.Dorleren
{
    [ParameterGroup(typeof(DorlerenConditionalParameterGroupTypeResolver), 126720)]
    public class MfdControlApiKeyStatusPg : DorlerenProprietaryPgBase
    {
        /// <summary>
        /// This is a getter-only override, so reads always return 2698 whatever value Populate
        /// received.
        /// </summary>
        public override ushort InstructionId => 2698;

        public override bool IsSingleFrame => false;

        public bool[] KeyState { get; } = new bool[50];
        
        public override string GetName()
        {
            return "Dorleren MFD Control API: Key State (Pressed/Non-Pressed)";
        }
        protected override IEnumerable<byte> ToBytes()
        {
            // Bit j of byte i holds key i*8+j, least significant bit first. Ten bytes give 80
            // bits, so bits 50 to 79 stay zero. Example: if only key 9 is pressed, byte 1 is 0x02.
            var data = new byte[10];
            for (var i = 0; i < 10; i++)
            {
                for (var j = 0; j < 8; j++)
                {
                    if (i*8+j < KeyState.Length && KeyState[i*8+j]) data[i] |= (byte)(1 << j);
                }
            }
            return base.ToBytes().Concat(data);
        }

        protected override int Populate(byte[] data)
        {
            var count = base.Populate(data);
            // Every byte after the header is read. Bits that map past key 49 are ignored, and keys
            // beyond the received bytes keep their previous state.
            for (var i = 0; i < data.Length-count; i++)
            {
                for (var j = 0; j < 8; j++)
                {
                    if (i*8+j < KeyState.Length) KeyState[i*8+j] = (data[count+i] & (1 << j)) != 0;
                }
            }
            return data.Length;
        }
        public override IKeyValueCollection GetKeyValues()
        {
            var result = base.GetKeyValues();
            result.Add("InstructionId", $"{InstructionId}");
            var index = 0;
            foreach (var b in KeyState)
            {
                result.Add($"{nameof(KeyState)} {index}", $"{b},");
                index++;
            }
            return result;
        }
    }

    /// <summary>
    /// This uses the same bitmap as MfdControlApiKeyStatusPg but is sent as a single frame on PGN
    /// 61184. Both classes must be changed together to keep the layouts equal.
    /// </summary>
    [ParameterGroup(typeof(DorlerenConditionalParameterGroupTypeResolver), 61184)]
    public class MfdControlApiKeyStatusSingleFramePg : DorlerenProprietaryPgBase
    {
        public override ushort InstructionId => 2698;

        public override bool IsSingleFrame => true;

        public bool[] KeyState { get; } = new bool[50];
        
        public override string GetName()
        {
            return "Dorleren MFD Control API (SingleFrame): Key State (Pressed/Non-Pressed)";
        }
        protected override IEnumerable<byte> ToBytes()
        {
            var data = new byte[10];
            for (var i = 0; i < 10; i++)
            {
                for (var j = 0; j < 8; j++)
                {
                    if (i*8+j < KeyState.Length && KeyState[i*8+j]) data[i] |= (byte)(1 << j);
                }
            }
            return base.ToBytes().Concat(data);
        }

        protected override int Populate(byte[] data)
        {
            var count = base.Populate(data);
            // The unpacking works the same way as in the multi-frame class: key i*8+j comes from
            // bit j of the i-th byte after the header.
            for (var i = 0; i < data.Length-count; i++)
            {
                for (var j = 0; j < 8; j++)
                {
                    if (i*8+j < KeyState.Length) KeyState[i*8+j] = (data[count+i] & (1 << j)) != 0;
                }
            }
            return data.Length;
        }
        public override IKeyValueCollection GetKeyValues()
        {
            var result = base.GetKeyValues();
            result.Add("InstructionId", $"{InstructionId}");
            var index = 0;
            foreach (var b in KeyState)
            {
                result.Add($"{nameof(KeyState)} {index}", $"{b},");
                index++;
            }
            return result;
        }
    }
}
