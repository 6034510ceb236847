using System.Net.Http;

namespace EvveTra.Infrastructure.Http.Proxy
{
    /// <summary>
    /// A service answered with a status that is not a success; the response is kept so that its
    /// status and error body can be read.
    /// </summary>
    public class CustomHttpRequestException : HttpRequestException
    {
        public CustomHttpRequestException(HttpResponse httpResponse)
            : base($"Response status code does not indicate success: {(int)httpResponse.StatusCode} ({httpResponse.HttpResponseMessage.ReasonPhrase}).", null, httpResponse.StatusCode)
        {
            HttpResponse = httpResponse;
        }

        public HttpResponse HttpResponse { get; }
    }
}
