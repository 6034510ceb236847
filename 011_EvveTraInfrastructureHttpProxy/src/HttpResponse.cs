using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace EvveTra.Infrastructure.Http.Proxy
{
    /// <summary>
    /// The answer of a service call. The message and its content stay open, so a failed call can
    /// still be read (for example its error body).
    /// </summary>
    public class HttpResponse
    {
        public HttpResponse(HttpResponseMessage httpResponseMessage)
        {
            HttpResponseMessage = httpResponseMessage;
        }

        public HttpResponseMessage HttpResponseMessage { get; }

        public HttpStatusCode StatusCode => HttpResponseMessage.StatusCode;

        public bool IsSuccessStatusCode => HttpResponseMessage.IsSuccessStatusCode;

        /// <summary>
        /// Throws a <see cref="CustomHttpRequestException"/> that carries this response when the
        /// status is not a success.
        /// </summary>
        public void EnsureSuccessStatusCode()
        {
            if (!IsSuccessStatusCode)
            {
                throw new CustomHttpRequestException(this);
            }
        }
    }

    /// <summary>
    /// The answer of a service call whose body is JSON with camelCase names.
    /// </summary>
    public class HttpResponse<T> : HttpResponse
    {
        private static readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        public HttpResponse(HttpResponseMessage httpResponseMessage) : base(httpResponseMessage)
        {
        }

        /// <summary>
        /// The body read as T; default(T) for an empty body. A failed call throws
        /// <see cref="CustomHttpRequestException"/> instead.
        /// </summary>
        public async Task<T> Content()
        {
            EnsureSuccessStatusCode();

            var json = await HttpResponseMessage.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<T>(json, _jsonSettings);
        }
    }
}
