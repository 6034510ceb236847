using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace EvveTra.Infrastructure.Http.Proxy
{
    /// <summary>
    /// The answer of a call whose body is read as a stream; nothing is buffered here, so a call
    /// sent with ResponseHeadersRead streams its content.
    /// </summary>
    public class HttpStreamResponse : HttpResponse
    {
        public HttpStreamResponse(HttpResponseMessage httpResponseMessage) : base(httpResponseMessage)
        {
        }

        /// <summary>
        /// The body as a stream. A failed call throws <see cref="CustomHttpRequestException"/>
        /// instead.
        /// </summary>
        public Task<Stream> Content()
        {
            EnsureSuccessStatusCode();

            return HttpResponseMessage.Content.ReadAsStreamAsync();
        }
    }
}
