/*
 * Each method awaits the send task and wraps its message without checking it. A failed status
 * stays silent until Content or EnsureSuccessStatusCode throws CustomHttpRequestException, while a
 * fault of the send itself surfaces from this await.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace EvveTra.Infrastructure.Http.Proxy
{
    /// <summary>
    /// Wraps the message of a sent request into the response types of the proxies.
    /// </summary>
    public static class HttpResponseMessageExtensions
    {
        public static async Task<HttpResponse> ToHttpResponseAsync(this Task<HttpResponseMessage> responseMessage)
        {
            return new HttpResponse(await responseMessage);
        }

        /// <summary>
        /// T matters only when Content later reads the body as JSON; nothing is read here.
        /// </summary>
        public static async Task<HttpResponse<T>> ToHttpResponseAsync<T>(this Task<HttpResponseMessage> responseMessage)
        {
            return new HttpResponse<T>(await responseMessage);
        }

        public static async Task<HttpStreamResponse> ToHttpStreamResponseAsync(this Task<HttpResponseMessage> responseMessage)
        {
            return new HttpStreamResponse(await responseMessage);
        }
    }
}
