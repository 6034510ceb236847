/*
 * Implements the version tag API over an injected HTTP client, building each request URL from an
 * environment-specific base URL plus the api/nodeversiontags segment. Each method issues one
 * request and turns the pending HTTP result into a typed or untyped HttpResponse without awaiting
 * it itself.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Infrastructure.Http.Core;
using EvveTra.Infrastructure.Http.Proxy;
using FileService.Contract.Dtos;

namespace FileService.Client.Proxies
{
    public class VersionTagsApi : IVersionTagsApi
    {
        private readonly IHttpClient _httpClient;
        private readonly Uri _baseUri;

        /// <summary>
        /// An expression-bodied property, so the segment is appended to the stored base URI again
        /// on every access.
        /// </summary>
        private Uri ApiUrl => _baseUri.Append("api/nodeversiontags");

        /// <summary>
        /// Reads the resolver's environment once here, so this instance keeps the base URL chosen
        /// at construction.
        /// </summary>
        public VersionTagsApi(IHttpClient httpClient, ITargetEnvironmentResolver targetEnvironmentResolver)
            : this(httpClient, targetEnvironmentResolver.TargetEnvironment)
        {
        }

        public VersionTagsApi(IHttpClient httpClient, TargetEnvironment targetEnvironment)
        {
            _httpClient = httpClient;
            _baseUri = FileServiceBaseUrls.GetBaseUrl(targetEnvironment);
        }

        public Task<HttpResponse<VersionTagResponseDto>> AddAsync(VersionTagPostDto dto)
        {
            return _httpClient.PostAsync(ApiUrl, dto).ToHttpResponseAsync<VersionTagResponseDto>();
        }

        public Task<HttpResponse<IEnumerable<VersionTagResponseDto>>> SearchAsync(string name, string type = null)
        {
            var queryParameters = new QueryParameters
            {
                { "name", name }
            };

            // A null or empty type omits the type parameter entirely instead of sending an empty
            // value.
            if (!string.IsNullOrEmpty(type)) {
                queryParameters.Add("type", type);
            }

            Uri uriWithQueryParameters = ApiUrl.Append(queryParameters);

            return _httpClient.GetAsync(uriWithQueryParameters).ToHttpResponseAsync<IEnumerable<VersionTagResponseDto>>();
        }

        public Task<HttpResponse> DeleteAsync(Guid id)
        {
            return _httpClient.DeleteAsync(ApiUrl.Append(id)).ToHttpResponseAsync();
        }

        /// <summary>
        /// Unlike the other methods, this builds an explicit HttpRequestMessage and sends it
        /// through SendAsync.
        /// </summary>
        public Task<HttpResponse<VersionTagResponseDto>> GetByIdAsync(Guid id)
        {
            Uri uriWithPath = ApiUrl.Append(id);
            var reqest = new HttpRequestMessage(HttpMethod.Get, uriWithPath);

            return _httpClient.SendAsync(reqest).ToHttpResponseAsync<VersionTagResponseDto>();
        }
    }
}
