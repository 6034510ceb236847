/*
 * Reads, uploads and deletes the binary content of a file service node over HTTP. Each request URI
 * is built from the environment's root, the node id and a storage strategy query parameter, with
 * further parameters added per operation. Requests go through the injected IHttpClient, and the
 * returned task is turned into a response wrapper by extension methods.
 */
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Infrastructure.Http.Core;
using EvveTra.Infrastructure.Http.Proxy;
using FileService.Contract.Dtos;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace FileService.Client.Proxies
{
    public class ContentsApi : IContentsApi
    {
        private readonly IHttpClient _httpClient;
        private readonly Uri _baseUri;

        private Uri ApiUrl(Guid nodeId)
        {
            return new Uri($"{_baseUri}api/nodes/{nodeId}/contents");
        }

        /// <summary>
        /// The resolver is read once here, so later changes to its environment do not affect this
        /// instance.
        /// </summary>
        public ContentsApi(IHttpClient httpClient, ITargetEnvironmentResolver targetEnvironmentResolver) : this(httpClient, targetEnvironmentResolver.TargetEnvironment) { }

        public ContentsApi(IHttpClient httpClient, TargetEnvironment targetEnvironment)
        {
            _httpClient = httpClient;
            _baseUri = FileServiceBaseUrls.GetBaseUrl(targetEnvironment);
        }

        /// <summary>
        /// When returnWithFullContent is true, the task completes only after the whole body is
        /// read. When it is false, the task completes once the headers arrive, so the body can be
        /// streamed.
        /// </summary>
        public Task<HttpStreamResponse> GetContentAsync(Guid nodeId, StorageStrategy storageStrategy, int? version = null, string apiKey = default, bool returnWithFullContent = true)
        {
            QueryParameters queryParameters = CreateStorageStrategyQueryParameter(storageStrategy);
            if (version.HasValue)
            {
                queryParameters.Add(() => version);
            }

            var uri = ApiUrl(nodeId).Append(queryParameters);

            HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
            // The api-key header is attached only for a non-empty key; otherwise the request
            // carries no such header.
            if (!string.IsNullOrEmpty(apiKey))
            {
                httpRequestMessage.Headers.Add("api-key", apiKey);
            }

            return _httpClient.SendAsync(httpRequestMessage, returnWithFullContent ? HttpCompletionOption.ResponseContentRead : HttpCompletionOption.ResponseHeadersRead).ToHttpStreamResponseAsync();
        }

        public Task<HttpResponse<NodeResponseDto>> SetContentAsync(Guid nodeId, byte[] content, StorageStrategy storageStrategy, string concurrency, string versionDescription = null, bool assureUnversionedIsVersioned = false)
        {
            // The byte array is wrapped rather than read up front. A null array throws
            // ArgumentNullException from the MemoryStream constructor before any request is made.
            StreamContent streamContent = new StreamContent(new MemoryStream(content));
            // The single form part is named "file" and uses the node id as its file name.
            streamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "file", FileName = nodeId.ToString() };
            MultipartFormDataContent multipartFormDataContent = new MultipartFormDataContent
            {
                streamContent
            };

            QueryParameters queryParameters = CreateStorageStrategyQueryParameter(storageStrategy);

            // A null concurrency value is replaced with an empty string, so the concurrency
            // parameter is still added.
            concurrency ??= "";
            queryParameters.Add(() => concurrency);

            // A null, empty or whitespace-only description is left out of the query.
            if (!string.IsNullOrWhiteSpace(versionDescription))
            {
                queryParameters.Add(() => versionDescription);
            }

            // The flag is added whether it is true or false.
            queryParameters.Add(() => assureUnversionedIsVersioned);

            var uri = ApiUrl(nodeId).Append(queryParameters);

            HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequestMessage.Content = multipartFormDataContent;

            return _httpClient.SendAsync(httpRequestMessage).ToHttpResponseAsync<NodeResponseDto>();
        }

        private QueryParameters CreateStorageStrategyQueryParameter(StorageStrategy storageStrategy)
        {
            var result = new QueryParameters();
            // The strategy is sent as its integer enum value under the name "storagestrategy".
            result.Add("storagestrategy", (int)storageStrategy);

            return result;
        }

        /// <summary>
        /// Without a version, only the storage strategy is sent.
        /// </summary>
        public Task<HttpResponse> DeleteContentAsync(Guid nodeId, StorageStrategy storageStrategy, int? version = null)
        {
            QueryParameters queryParameters = CreateStorageStrategyQueryParameter(storageStrategy);
            if (version.HasValue)
            {
                queryParameters.Add(() => version);
            }

            var uri = ApiUrl(nodeId).Append(queryParameters);

            return _httpClient.DeleteAsync(uri).ToHttpResponseAsync();
        }
    }
}
