/*
 * The HTTP sending contract that HttpClient implements. It has verb helpers that take an optional
 * JSON body, and it sends raw request messages with the shared headers added.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace EvveTra.Infrastructure.Http.Core
{
    public interface IHttpClient
    {
        Task<HttpResponseMessage> DeleteAsync(System.Uri requestUri);
        Task<HttpResponseMessage> GetAsync(System.Uri requestUri);
        Task<HttpResponseMessage> PostAsync(System.Uri requestUri);
        Task<HttpResponseMessage> PostAsync(System.Uri requestUri, object body);
        Task<HttpResponseMessage> PatchAsync(System.Uri requestUri, object body);
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage requestMessage);
        /// <summary>
        /// This overload lets callers choose when the returned task completes: after the full
        /// content or after the headers.
        /// </summary>
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage requestMessage, HttpCompletionOption completionOption);
    }
}
