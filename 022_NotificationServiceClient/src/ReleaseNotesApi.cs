/*
 * Reads release notes from the same service and base URI table as NotificationsApi, under the
 * api/releasenotes route. It uses the same two-constructor pattern, and each call is a GET
 * converted with ToHttpResponseAsync.
 */
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Infrastructure.Http.Core;
using EvveTra.Infrastructure.Http.Proxy;
using NotificationService.Contract;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NotificationService.Client
{
    public class ReleaseNotesApi : IReleaseNotesApi
    {
        private readonly IHttpClient _httpClient;

        private readonly Uri _baseUri;

        private Uri ApiUrl => _baseUri.Append("api/releasenotes");

        /// <summary>
        /// Takes the environment from the resolver once. An unmapped environment throws here, in
        /// the delegated constructor.
        /// </summary>
        public ReleaseNotesApi(IHttpClient httpClient, ITargetEnvironmentResolver targetEnvironmentResolver)
            : this(httpClient, targetEnvironmentResolver.TargetEnvironment)
        {
        }

        public ReleaseNotesApi(IHttpClient httpClient, TargetEnvironment targetEnvironment)
        {
            _httpClient = httpClient;
            _baseUri = NotificationServiceBaseUrls.GetBaseUrl(targetEnvironment);
        }

        public Task<HttpResponse<ReleaseNoteResponseDto>> GetByIdAsync(Guid id)
        {
            // The note id is appended as a path segment after the collection route.
            return _httpClient.GetAsync(ApiUrl.Append(id)).ToHttpResponseAsync<ReleaseNoteResponseDto>();
        }

        public Task<HttpResponse<IEnumerable<ReleaseNoteResponseDto>>> Get(string system = null, int? count = null)
        {
            var uri = ApiUrl;

            var query = new QueryParameters();

            // A null or empty system is left out rather than sent as an empty value.
            if (!String.IsNullOrEmpty(system))
                query.Add(() => system);
            // Without a count, no limit parameter is sent. If both filters are absent, the query
            // adds no parameters at all.
            if (count.HasValue)
                query.Add(() => count);

            uri = uri.Append(query);

            return _httpClient.GetAsync(uri).ToHttpResponseAsync<IEnumerable<ReleaseNoteResponseDto>>();
        }
    }
}
