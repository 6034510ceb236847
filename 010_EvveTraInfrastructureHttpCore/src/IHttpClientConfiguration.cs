/*
 * Supplies per-request header values; returning null leaves that header out.
 */
using System.Threading.Tasks;

namespace EvveTra.Infrastructure.Http.Core
{
    public interface IHttpClientConfiguration
    {
        Task<string> ResolveToken();
        Task<string> ResolveOriginator();
        Task<string> ResolveCorrelationId();
    }
}
