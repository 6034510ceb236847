/*
 * Answers request group function messages. For a request aimed at this node or at the global
 * address, it asks the host for the requested parameter groups, filters them by any request field
 * pairs, and writes the matches back to the requester. An addressed request that cannot be served
 * gets an acknowledge group function naming the reason: a bad transmission interval, an
 * unsupported PGN, or request fields that matched no reply. A global request that cannot be served
 * gets no reply.
 */
using System.Linq;
using EvveTra.Can.J1939;
using EvveTra.Can.J1939.Handlers;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns;
using EvveTra.Infrastructure.Logging;
using Microsoft.Extensions.Logging;

namespace EvveTra.Can.Nmea2000.Handlers
{
    public class RequestGroupFunctionReceivedHandler : IParameterGroupReceivedHandler
    {
        private readonly ILogger _logger = DefaultLoggerFactory.CreateLogger<RequestGroupFunctionReceivedHandler>();

        private IParameterGroupReceivedHandlerHost _host;
        public bool IsInitialized => _host != null;

        public void Initialize(IParameterGroupReceivedHandlerHost host)
        {
            _host = host;
        }

        public void Handle(IParameterGroup parameterGroup, SourceInfo sourceInfo, ParameterGroupReceivedContext context)
        {
            if (!CanHandle(parameterGroup))
            {
                return;
            }

            // Marked handled and stopped before the address check, so a request meant for another
            // node is still consumed here and reaches no later handler.
            context.SetIsHandled();
            context.StopProgagation();

            // Only the node addressed, or every node for a global request, answers.
            if (parameterGroup.DestinationAddress != _host.GetAddress() && parameterGroup.DestinationAddress != J1939.J1939.GlobalAddress)
                return;

            var connectionMethod = sourceInfo.ConnectionMethod;

            var request = parameterGroup as RequestGroupFunctionPg;
            var requestedPgn = (int)request.RequestedPgn;

            _logger?.LogDebug(
                $"Request Group Function received. " +
                $"FunctionCode {request.GroupFunctionCode}, " +
                $"requested Pgn {requestedPgn}, ConnectionMethod: {sourceInfo.ConnectionMethod}");

            // An invalid interval is refused only for addressed requests; a global request with
            // the same interval goes on to be answered normally.
            if (!TransmissionIntervalIsValid(request) && request.DestinationAddress != J1939.J1939.GlobalAddress)
            {
                var acknowledgePg = new AcknowledgeGroupFunctionPg
                {
                    DestinationAddress = parameterGroup.SourceAddress,
                    RequestedPgn = requestedPgn,
                    TransmissionIntervalErrorCode = Pgns.ComplexRequest
                        .TransmissionIntervalErrorCode.TransmitIntervalisLessThanMeasurement
                };

                Write(acknowledgePg, request.SourceAddress, _host, connectionMethod);

                return;
            }

            // A null result from the host counts as no responses.
            var responses =
                _host.OnParameterGroupRequested(request.RequestedPgn, request) ??
                Enumerable.Empty<IParameterGroup>();

            //Check if requested Pgn is supported
            if (responses.Any() == false && request.DestinationAddress != J1939.J1939.GlobalAddress)
            {
                var acknowledgePg = new AcknowledgeGroupFunctionPg
                {
                    DestinationAddress = parameterGroup.SourceAddress,
                    RequestedPgn = request.RequestedPgn,
                    PgnErrorCode = Pgns.ComplexRequest.PgnErrorCode.PgnNotSupported
                };

                Write(acknowledgePg, request.SourceAddress, _host, connectionMethod);

                return;
            }

            var pgsWritten = false;
            foreach (var response in responses)
            {
                // With no request field pairs, every response is sent; otherwise only those whose
                // fields all equal the requested values are sent.
                if (request.NumberOfPairsOfRequestParametersToFollow == 0 || IsMatch(request, response))
                {
                    Write(response, request.SourceAddress, _host, connectionMethod);

                    pgsWritten = true;
                }
            }

            // Reached with at least one response, since the empty case returned above, so First()
            // has an element; its fields supply the per-parameter error codes.
            if (!pgsWritten && request.DestinationAddress != J1939.J1939.GlobalAddress)
            {
                var acknowledgePg = new AcknowledgeGroupFunctionPg
                {
                    DestinationAddress = parameterGroup.SourceAddress,
                    RequestedPgn = requestedPgn,
                    NumberOfRequestedParameters = request.NumberOfPairsOfRequestParametersToFollow,
                    RequestFieldsErrorCodes = request.GetParameterErrorCodes(responses.First()).ToArray()
                };

                Write(acknowledgePg, request.SourceAddress, _host, connectionMethod);
            }
        }

        private void Write(IParameterGroup parameterGroup, int destinationAddress, IParameterGroupReceivedHandlerHost host, ConnectionMethod connectionMethod = ConnectionMethod.Destination)
        {
            host.Write(parameterGroup, destinationAddress, connectionMethod);
        }

        /// <summary>
        /// Valid intervals are 0, or values above 100 other than uint.MaxValue - 1. For example, 50
        /// fails, 101 passes, 0xFFFFFFFE fails and 0xFFFFFFFF passes.
        /// </summary>
        private bool TransmissionIntervalIsValid(RequestGroupFunctionPg request)
            => request.TransmissionInterval == 0 ||
               request.TransmissionInterval > 100 && request.TransmissionInterval != uint.MaxValue - 1;


        private bool CanHandle(IParameterGroup parameterGroup) => parameterGroup is RequestGroupFunctionPg;

        /// <summary>
        /// Reads RequestFieldsData as a run of pairs: a field number byte followed by ceil(size/8)
        /// value bytes, where size is the candidate's bit size for that field. For example, a
        /// 12-bit field takes 2 value bytes, which are masked to 12 bits and compared byte by byte
        /// with the candidate's value; when that value yields 2 bytes, the next pair starts 3 bytes
        /// on. Every pair must match. Running short of data or any mismatch returns false, and
        /// empty data returns false.
        /// </summary>
        private static bool IsMatch(RequestGroupFunctionPg requestPg, IParameterGroup requestedPgCandidate)
        {
            var index = 0;

            do
            {
                if (index >= requestPg.RequestFieldsData.Length)
                {
                    return false;
                }

                var requestField = requestPg.RequestFieldsData[index];
                var requestedFieldSize = requestedPgCandidate.GetFieldSize(requestField);
                var pgFieldBytes =
                    BitHelper.GetBytes(requestedPgCandidate.GetFieldValue(requestField), requestedFieldSize);
                var length = requestedFieldSize / 8 + (requestedFieldSize % 8 > 0 ? 1 : 0);
                var fieldData = requestPg.RequestFieldsData.Skip(index + 1).Take(length).ToArray();
                if (fieldData.Length < length)
                {
                    return false;
                }

                fieldData = BitHelper.ApplyBitMask(fieldData, requestedFieldSize);
                var fieldDataIndex = 0;
                foreach (var pgFieldByte in pgFieldBytes)
                {
                    index++;

                    if (fieldDataIndex >= fieldData.Length || fieldData[fieldDataIndex] != pgFieldByte)
                    {
                        return false;
                    }

                    fieldDataIndex++;
                }

                index++;

            } while (index < requestPg.RequestFieldsData.Length);

            return true;
        }
    }
}
