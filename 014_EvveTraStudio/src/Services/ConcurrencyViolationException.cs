/*
 * Exception for concurrency violations. The parameterless constructor uses a localized message
 * from CommonRes, the others take a caller message, and the protected constructor supports
 * serialization.
 */
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.Services
{
    [global::System.Serializable]
    internal class ConcurrencyViolationException : Exception
    {
        public ConcurrencyViolationException() : base(CommonRes.ConcurrencyViolationExceptionMessage) { }

        public ConcurrencyViolationException(string message) : base(message) { }

        public ConcurrencyViolationException(string message, Exception innerException) : base(message, innerException) { }

        protected ConcurrencyViolationException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
