/*
 * Holds a snapshot of one validator at drain time. NmeaAddress receives the validator's
 * SourceAddress, which is null when any sender was accepted.
 */
using EvveTra.Can.Messaging;

// ReSharper disable once CheckNamespace
namespace EvveTra.Can.J1939
{
   public class ParameterGroupResponseStatus
    {
        public IParameterGroup Request { get; set; }
        public IParameterGroup Response { get; set; }
        public bool IsSuccess { get; private set; }
        public bool IsExpired { get; private set; }

        public int? NmeaAddress { get; set; }

        public ParameterGroupResponseStatus(IParameterGroup request, IParameterGroup response, bool isSuccess, bool isExpired, int? nmeaAddress)
        {
            Request = request;
            Response = response;
            IsSuccess = isSuccess;
            IsExpired = isExpired;
            NmeaAddress = nmeaAddress;
        }
    }
}
