/*
 * Builds and parses the command variant of the 126208 group function. The frame has a six-byte
 * header: the function code, a little-endian 24-bit commanded PGN, a byte pairing a reserved
 * nibble with the priority setting, and a pair count. The command field bytes that follow are
 * carried verbatim.
 */
using System;
using System.Collections.Generic;

using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.ComplexRequest;
using EvveTra.Infrastructure.Text;


namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup(typeof(DefaultN2kConditionalParameterGroupTypeResolver), 126208)]
    public sealed class CommandGroupFunctionPg : GroupFunctionParameterGroupBase
    {
        public override GroupFunctionCode GroupFunctionCode => GroupFunctionCode.CommandMessage;

        public int CommandedPgn { get; set; }

        public byte NmeaReserved => 0xF;

        public PrioritySetting PrioritySetting { get; set; } = PrioritySetting.DoNotChangePriority;

        public byte NumberOfPairsOfCommandedParametersToFollow { get; set; }

        /// <summary>
        /// Must be set before GetData, which sizes the frame from its length; SetData fills it with
        /// every byte after the header.
        /// </summary>
        public byte[] CommandFieldsData { get; set; }

        public override byte[] GetData()
        {
            var data = new byte[6 + CommandFieldsData.Length];
            data[0] = (byte) GroupFunctionCode;
            // PGN 127507 (0x01F213) is written as 0x13, 0xF2, 0x01.
            data[1] = (byte) CommandedPgn;
            data[2] = (byte) (CommandedPgn >> 8);
            data[3] = (byte) (CommandedPgn >> 16);
            // & binds tighter than |, so only the priority setting is masked to four bits, and the
            // reserved 0xF fills the high nibble.
            data[4] = (byte) ((NmeaReserved << 4) | (byte) PrioritySetting & 0x0F);
            data[5] = NumberOfPairsOfCommandedParametersToFollow;
            CommandFieldsData.CopyTo(data, 6);
            return data;
        }

        public override void SetData(byte[] data)
        {
            CommandedPgn = data[3] << 16 | data[2] << 8 | data[1];

            PrioritySetting = (PrioritySetting) (byte) (data[4] & 0x0F);

            // The count is taken as sent, independent of how many bytes follow it.
            NumberOfPairsOfCommandedParametersToFollow = data[5];

            // Byte 0 is not read back, and the input needs at least six bytes.
            CommandFieldsData = new byte[data.Length - 6];
            Array.Copy(data, 6, CommandFieldsData, 0, CommandFieldsData.Length);
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection()
            {
                {"GroupFunctionCode", $"{GroupFunctionCode}"},

                {"CommandedPgn", $"{CommandedPgn}"},
                {"PrioritySetting", $"{PrioritySetting}"},
                {"NmeaReserved", $"{NmeaReserved}"},
                {"NumberOfPairsOfCommandedParametersToFollow", $"{NumberOfPairsOfCommandedParametersToFollow}"},
                {"CommandFieldsData", $"{CommandFieldsData.ByteArrayToHexString(",")}"},
            };
        }

        public override string GetName()
        {
            return "Command Group Function";
        }
    }
}
