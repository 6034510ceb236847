/*
 * Builds and parses the request variant of the 126208 group function, and checks a candidate
 * parameter group against the field filters it carries. The frame has an eleven-byte little-endian
 * header: the function code, a 24-bit requested PGN, a 32-bit transmission interval, a 16-bit
 * offset and a pair count. Request field bytes follow. IsMatch and GetParameterErrorCodes walk
 * those bytes the same way, reading field sizes and values from the candidate group; the first
 * gives a yes or no, and the second gives one code per field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.ComplexRequest;
using EvveTra.Infrastructure.Text;


namespace EvveTra.Can.Nmea2000.Pgns
{
    [ParameterGroup(typeof(DefaultN2kConditionalParameterGroupTypeResolver), 126208)]
    public class RequestGroupFunctionPg : GroupFunctionParameterGroupBase
    {
        public override ComplexRequest.GroupFunctionCode GroupFunctionCode => ComplexRequest.GroupFunctionCode.RequestMessage;
        /// <summary>
        /// Interval and offset default to all ones, so a request that never sets them sends
        /// 0xFFFFFFFF and 0xFFFF.
        /// </summary>
        public uint TransmissionInterval { get; set; } = 0xffffffff;
        public ushort TransmissionIntervalOffset { get; set; } = 0xffff;
        public int RequestedPgn { get; set; }
        public byte NumberOfPairsOfRequestParametersToFollow { get; set; }
        /// <summary>
        /// Must be non-null before GetData or the matching methods are called. It is a run of
        /// entries, each a field number byte followed by that field's value bytes.
        /// </summary>
        public byte[] RequestFieldsData { get; set; }

        public override byte[] GetData()
        {
            var data = new byte[11 + RequestFieldsData.Length];
            data[0] = (byte) GroupFunctionCode;
            data[1] = (byte) RequestedPgn;
            data[2] = (byte) (RequestedPgn >> 8);
            data[3] = (byte) (RequestedPgn >> 16);

            data[4] = (byte) (TransmissionInterval);
            data[5] = (byte) (TransmissionInterval >> 8);
            data[6] = (byte) (TransmissionInterval >> 16);
            data[7] = (byte) (TransmissionInterval >> 24);

            data[8] = (byte) (TransmissionIntervalOffset);
            data[9] = (byte) (TransmissionIntervalOffset >> 8);

            data[10] = NumberOfPairsOfRequestParametersToFollow;

            RequestFieldsData.CopyTo(data, 11);


            return data;
        }

        public override void SetData(byte[] data)
        {
            RequestedPgn = data[3] << 16 | data[2] << 8 | data[1]; 
            TransmissionInterval = (uint)data[7] << 24 | (uint)data[6] << 16 | (uint)data[5] << 8 | data[4];
            TransmissionIntervalOffset = (ushort)(data[9] << 8 | data[8]); 
            NumberOfPairsOfRequestParametersToFollow = data[10];
            // Everything after the eleven header bytes becomes field data, so the input needs at
            // least eleven bytes. Byte 0 is not read back.
            RequestFieldsData = new byte[data.Length - 11];

            Array.Copy(data, 11, RequestFieldsData, 0, RequestFieldsData.Length);
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection()
            {
                {"GroupFunctionCode", $"{GroupFunctionCode}"},
                {"RequestedPgn", $"{RequestedPgn}"},
                {"TransmissionInterval", $"{TransmissionInterval}"},
                {"TransmissionIntervalOffset", $"{TransmissionIntervalOffset}"},
                {"NumberOfPairsOfRequestParametersToFollow", $"{NumberOfPairsOfRequestParametersToFollow}"},
                {"RequestFieldsData", $"{RequestFieldsData.ByteArrayToHexString(",")}"},
            };
        }

        public override string GetName()
        {
            return "Request Group Function";
        }

        public bool IsMatch(IParameterGroup requestedPg)
        {
            var i = 0;
            // No filter entries means any group matches.
            if (RequestFieldsData.Length == 0) return true;
            do
            {
                var fieldNumber = RequestFieldsData[i];
                // GetFieldSize is treated as a bit count: len rounds it up to whole bytes, so a
                // 12-bit field takes two request bytes.
                var fieldSize = requestedPg.GetFieldSize(fieldNumber);
                var fieldValueBytes = BitHelper.GetBytes(requestedPg.GetFieldValue(fieldNumber), fieldSize);

                var len = fieldSize / 8 + (fieldSize % 8 > 0 ? 1 : 0);
                var requestFieldValue = RequestFieldsData.Skip(i + 1).Take(len).ToArray();
                // The request bytes go through ApplyBitMask with the same bit size before they are
                // compared with the bytes BitHelper produced from the candidate's value.
                requestFieldValue = requestFieldValue.ApplyBitMask(fieldSize);

                var fieldValueBytesIdx = 0;
                // Any byte that differs, or request data that runs out first, rejects the group at
                // once. i advances once per compared byte.
                foreach (var fieldValueByte in fieldValueBytes)
                {
                    i++;
                    if (fieldValueBytesIdx >= requestFieldValue.Length ||
                        requestFieldValue[fieldValueBytesIdx] != fieldValueByte)
                    {
                        return false;
                    }

                    fieldValueBytesIdx++;
                }

                // One more step moves past the entry. With a field number at index 0 and two value
                // bytes, the next field number is read at index 3.
                i++;

            } while (i < RequestFieldsData.Length);

            return true;
        }

        /// <summary>
        /// Runs the same walk as IsMatch but checks every entry, giving RequestOutOfRange for a
        /// mismatched field and NoError otherwise, in request order. An empty filter yields an
        /// empty list. The result has the element type that
        /// AcknowledgeGroupFunctionPg.RequestFieldsErrorCodes holds.
        /// </summary>
        public IEnumerable<ParameterErrorCode> GetParameterErrorCodes(IParameterGroup requestedPg)
        {
            var parameterErrors = new List<ParameterErrorCode>();
            var i = 0;
            if (RequestFieldsData.Length == 0) return parameterErrors;
            do
            {
                var fieldNumber = RequestFieldsData[i];
                var fieldSize = requestedPg.GetFieldSize(fieldNumber);
                var fieldValueBytes = BitHelper.GetBytes(requestedPg.GetFieldValue(fieldNumber), fieldSize);

                var len = fieldSize / 8 + (fieldSize % 8 > 0 ? 1 : 0);
                var requestFieldValue = RequestFieldsData.Skip(i + 1).Take(len).ToArray();
                requestFieldValue = requestFieldValue.ApplyBitMask(fieldSize);

                var fieldValueBytesIdx = 0;
                var isMatchError = false;
                foreach (var fieldValueByte in fieldValueBytes)
                {
                    if (fieldValueBytesIdx >= requestFieldValue.Length ||
                        requestFieldValue[fieldValueBytesIdx] != fieldValueByte)
                    {
                        isMatchError = true;
                        break;
                    }

                    fieldValueBytesIdx++;
                }

                if (isMatchError)
                {
                    parameterErrors.Add(ParameterErrorCode.RequestOutOfRange);
                }
                else
                {
                    parameterErrors.Add(ParameterErrorCode.NoError);
                }

                // The break skips per-byte stepping, so the index jumps past the field number and
                // all of the candidate's value bytes at once, landing where IsMatch would.
                i = i + fieldValueBytes.Length + 1;
            } while (i < RequestFieldsData.Length);

            return parameterErrors;
        }
    }
}
