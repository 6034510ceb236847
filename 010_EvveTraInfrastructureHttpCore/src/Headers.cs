/*
 * Header names used on outgoing service requests: authorization, API key, originator and
 * correlation id.
 */
namespace EvveTra.Infrastructure.Http.Core
{
    public static class Headers
    {
        public const string Authorization = "Authorization";
        public const string ApiKey = "api-key";
        public const string Originator = "originator";
        public const string CorrelationId = "X-Correlation-Id";
    }
}
