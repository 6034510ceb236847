/*
 * Wraps one System.Net.Http.HttpClient so every outgoing request carries the same set of headers.
 * The GET, POST, PATCH and DELETE helpers build an HttpRequestMessage. When a body is given, it is
 * serialised to camel-case JSON. Each request then goes through the public SendAsync, which first
 * calls AddHeaders and then sends on the inner client. Header values come from
 * IHttpClientConfiguration and are resolved again for every request, so changed tokens take effect
 * at once. The inner client is created lazily on the first send and reused for every later request
 * of the same instance.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace EvveTra.Infrastructure.Http.Core
{
    public class HttpClient : IHttpClient
    {
        /// <summary>
        /// Static, so one lock object is shared by all instances; it only guards the lazy creation
        /// in GetHttpClient.
        /// </summary>
        private static readonly object _httpClientLock = new object();
        private readonly IHttpClientConfiguration _httpClientConfiguration;
        /// <summary>
        /// Null until the first send; after that the same client serves every request from this
        /// instance.
        /// </summary>
        private System.Net.Http.HttpClient _client;

        public HttpClient(IHttpClientConfiguration httpClientConfiguration)
        {
            _httpClientConfiguration = httpClientConfiguration;
        }

        public Task<HttpResponseMessage> GetAsync(Uri requestUri)
        {
            return SendAsync("GET", requestUri);
        }

        /// <summary>
        /// Sends a POST without content; the path alone says what to do.
        /// </summary>
        public Task<HttpResponseMessage> PostAsync(Uri requestUri)
        {
            return SendAsync("POST", requestUri);
        }

        public Task<HttpResponseMessage> PostAsync(Uri requestUri, object body)
        {
            return SendAsync("POST", requestUri, body);
        }

        public Task<HttpResponseMessage> PatchAsync(Uri requestUri, object body)
        {
            return SendAsync("PATCH", requestUri, body);
        }

        public Task<HttpResponseMessage> DeleteAsync(Uri requestUri)
        {
            return SendAsync("DELETE", requestUri);
        }

        /// <summary>
        /// The completion option lets callers stop waiting once headers arrive, for example
        /// ResponseHeadersRead when streaming a large body.
        /// </summary>
        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage requestMessage, HttpCompletionOption completionOption)
        {
            // Headers go onto the caller's message before sending, so the caller's own message is
            // modified.
            await AddHeaders(requestMessage);

            var client = GetHttpClient();
            return await client.SendAsync(requestMessage, completionOption);
        }

        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage requestMessage)
        {
            await AddHeaders(requestMessage);

            var client = GetHttpClient();
            return await client.SendAsync(requestMessage);
        }

        private Task<HttpResponseMessage> SendAsync(string httpVerb, Uri requestUri)
        {
            var requestMessage = new HttpRequestMessage(new HttpMethod(httpVerb), requestUri);

            return SendAsync(requestMessage);
        }

        /// <summary>
        /// Camel-casing maps a property OrderId to "orderId"; a null body serialises to the JSON
        /// text null rather than to empty content.
        /// </summary>
        private Task<HttpResponseMessage> SendAsync(string httpVerb, Uri requestUri, object body)
        {
            var stringContent = JsonConvert.SerializeObject(
                body,
                new JsonSerializerSettings {ContractResolver = new CamelCasePropertyNamesContractResolver()});

            var httpRequestMessage = new HttpRequestMessage(new HttpMethod(httpVerb), requestUri);
            // The content type is application/json with a UTF-8 charset.
            httpRequestMessage.Content = new StringContent(stringContent, Encoding.UTF8, "application/json");

            return SendAsync(httpRequestMessage);
        }

        /// <summary>
        /// The three resolvers are awaited one after another; a null result means that header is
        /// left out of the request.
        /// </summary>
        private async Task AddHeaders(HttpRequestMessage requestMessage)
        {
            // The presence of this header will cause some responses to negotiate with JSON.
            requestMessage.Headers.Add("X-Requested-With", "XMLHttpRequest");

            var token = await _httpClientConfiguration.ResolveToken();
            if (token != null)
            {
                // A resolved token "abc" becomes the header value "Bearer abc".
                requestMessage.Headers.Add("Authorization", $"Bearer {token}");
            }

            var originator = await _httpClientConfiguration.ResolveOriginator();
            if (originator != null)
            {
                requestMessage.Headers.Add("originator", originator ?? "");
            }

            var correlationId = await _httpClientConfiguration.ResolveCorrelationId();
            if (correlationId != null)
            {
                requestMessage.Headers.Add("X-Correlation-Id", correlationId);
            }
        }

        private System.Net.Http.HttpClient GetHttpClient()
        {
            // Without the lock, two first calls running at once could each create a separate
            // client.
            lock (_httpClientLock)
            {
                if (_client == null)
                {
                    _client = new System.Net.Http.HttpClient();
                }

                return _client;
            }
        }
    }
}
