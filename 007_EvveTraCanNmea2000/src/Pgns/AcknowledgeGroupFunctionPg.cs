/*
 * Builds and parses the acknowledge variant of the group function parameter group registered at
 * 126208. The frame starts with a six-byte header: the function code, a 24-bit little-endian
 * requested PGN, a byte holding two error codes, and a parameter count. Per-parameter error codes
 * follow, packed two to a byte. GetData and SetData use the same layout in opposite directions,
 * and GetKeyValues renders the properties as text for display.
 */
using System.Collections.Generic;
using System.Linq;

using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.ComplexRequest;
using EvveTra.Infrastructure.Text;


namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup(typeof(DefaultN2kConditionalParameterGroupTypeResolver), 126208)]
    public sealed class AcknowledgeGroupFunctionPg : GroupFunctionParameterGroupBase
    {
        public override GroupFunctionCode GroupFunctionCode => GroupFunctionCode.AcknowledgeMessage;
        public int RequestedPgn { get; set; }
        public PgnErrorCode PgnErrorCode { get; set; }
        public TransmissionIntervalErrorCode TransmissionIntervalErrorCode { get; set; }
        public byte NumberOfRequestedParameters { get; set; }
        /// <summary>
        /// Defaults to empty so GetData can pad with NoError without a null check; SetData replaces
        /// it with the decoded list.
        /// </summary>
        public ParameterErrorCode[] RequestFieldsErrorCodes { get; set; } = new ParameterErrorCode[0];

        public override byte[] GetData()
        {
            // Byte 4 puts the transmission interval error in the high nibble and the PGN error in
            // the low nibble; the requested PGN occupies bytes 1-3, low byte first.
            var data = new List<byte>
            {
                (byte) GroupFunctionCode,
                (byte) RequestedPgn,
                (byte) (RequestedPgn >> 8),
                (byte) (RequestedPgn >> 16),
                (byte) ((byte) TransmissionIntervalErrorCode<<4 | (byte)PgnErrorCode),
                NumberOfRequestedParameters
            };

            // Walks the parameters in pairs so each output byte carries two codes: the
            // even-indexed code in the low nibble and the next one in the high nibble. Example: a
            // count of 3 with codes [A, B, C] emits (B<<4 | A) and then C alone, so the body is 6
            // + ceil(count/2) bytes. Codes missing from a shorter array are sent as NoError.
            for (int i = 0; i < NumberOfRequestedParameters; i = i + 2)
            {
                var first = ParameterErrorCode.NoError;

                try
                {
                    if (RequestFieldsErrorCodes.Length > i)
                    {
                        first = RequestFieldsErrorCodes[i];
                    }
                }
                catch (System.Exception e)
                {
                    throw e;
                }

                // Only an odd count reaches the else branch, and only on its last pass, which
                // leaves the high nibble zero.
                if (NumberOfRequestedParameters > i + 1)
                {
                    var second = ParameterErrorCode.NoError;
                    if (RequestFieldsErrorCodes.Length > i + 1)
                    {
                        second = RequestFieldsErrorCodes[i + 1];
                    }
                    data.Add((byte)(((byte)second<<4) | (byte)first));
                }
                else
                {
                    data.Add((byte)first);
                }
            }

            return data.ToArray();
        }

        public override void SetData(byte[] data)
        {
            // Byte 0, the function code, is not read back because the class fixes it. The PGN is
            // rebuilt low byte first from bytes 1-3, so the input needs at least six bytes.
            RequestedPgn = data[3] << 16 | data[2] << 8 | data[1];
            // The PGN error takes only the low three bits of byte 4, and the transmission interval
            // error takes its high nibble.
            PgnErrorCode = (PgnErrorCode) (byte) (data[4] & 0x7);
            TransmissionIntervalErrorCode = (TransmissionIntervalErrorCode) (byte) (data[4] >> 4);
            NumberOfRequestedParameters = data[5];

            var parameterErrors = new List<ParameterErrorCode>();
            var parsedParameters = 0;
            // Every byte from index 6 adds the code in its low three bits. The declared count only
            // decides whether the high nibble is read too, so a final half-used byte adds just one
            // code.
            for (int i = 6; i < data.Length; i++)
            {
                var first = (ParameterErrorCode) (byte) (data[i] & 0x7);
                parameterErrors.Add(first);
                parsedParameters++;

                if (parsedParameters < NumberOfRequestedParameters)
                {
                    var second = (ParameterErrorCode) (byte) (data[i] >> 4);
                    parameterErrors.Add(second);
                    parsedParameters++;
                }
            }

            RequestFieldsErrorCodes = parameterErrors.ToArray();
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection()
            {
                {"GroupFunctionCode", $"{GroupFunctionCode}"},

                {"RequestedPgn", $"{RequestedPgn}"},
                {"PgnErrorCode", $"{PgnErrorCode}"},
                {"TransmissionIntervalErrorCode", $"{TransmissionIntervalErrorCode}"},
                {"NumberOfRequestedParameters", $"{NumberOfRequestedParameters}"},
                {
                    "RequestFieldsErrorCodes",
                    $"{RequestFieldsErrorCodes.Select(e => (byte) e).ToArray().ByteArrayToHexString(",")}"
                },
            };
        }

        public override string GetName()
        {
            return "Acknowledge Group Function";
        }
    }
}
