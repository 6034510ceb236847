/*
 * Exposes list, read, create, update and delete calls for organizations, each sent through the
 * injected IHttpClient and turned into a typed HttpResponse. Unlike the sibling proxies, it builds
 * the collection URL with the Append extension on the base Uri instead of with string
 * interpolation. The base itself is looked up once per instance from the environment table.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AuthorizationService.Contract;
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Infrastructure.Http.Core;
using EvveTra.Infrastructure.Http.Proxy;

namespace AuthorizationService.Client.Proxies
{
    public class OrganizationsApi : IOrganizationsApi
    {
        private readonly IHttpClient _httpClient;
        private readonly Uri _baseUri;

        /// <summary>
        /// Recomputed on each access from the fixed base, so every call starts from the same
        /// collection URL.
        /// </summary>
        private Uri ApiUrl => _baseUri.Append("api/organizations");

        public OrganizationsApi(IHttpClient httpClient, ITargetEnvironmentResolver targetEnvironmentResolver) : this(httpClient, targetEnvironmentResolver.TargetEnvironment)
        {
        }

        public Task<HttpResponse<IEnumerable<OrganizationResponseDto>>> ListAsync()
        {
            // Sends the bare collection URL with no filter or paging parameters.
            return _httpClient.GetAsync(ApiUrl)
                .ToHttpResponseAsync<IEnumerable<OrganizationResponseDto>>();
        }

        /// <summary>
        /// If the environment is missing from the table, the dictionary lookup throws
        /// KeyNotFoundException here, before any request is made.
        /// </summary>
        public OrganizationsApi(IHttpClient httpClient, TargetEnvironment targetEnvironment)
        {
            _httpClient = httpClient;
            _baseUri = AuthorizationServiceBaseUrls.GetBaseUrl(targetEnvironment);
        }

        /// <summary>
        /// Get one organization
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Task<HttpResponse<OrganizationResponseDto>> GetByIdAsync(Guid id)
        {
            return _httpClient.GetAsync(ApiUrl.Append(id))
                .ToHttpResponseAsync<OrganizationResponseDto>();
        }

        /// <summary>
        /// Add a new organization
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public Task<HttpResponse<OrganizationResponseDto>> AddAsync(OrganizationPostDto dto)
        {
            return _httpClient.PostAsync(ApiUrl, dto).ToHttpResponseAsync<OrganizationResponseDto>();
        }

        /// <summary>
        /// Update an organization
        /// </summary>
        /// <param name="id"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        public Task<HttpResponse<OrganizationResponseDto>> UpdateAsync(Guid id, OrganizationPatchDto dto)
        {
            // The id only selects the target in the URL; the dto carries the changes and is sent
            // with PATCH.
            return _httpClient.PatchAsync(ApiUrl.Append(id), dto).ToHttpResponseAsync<OrganizationResponseDto>();
        }

        /// <summary>
        /// Delete an organization
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Task<HttpResponse> DeleteAsync(Guid id)
        {
            return _httpClient.DeleteAsync(ApiUrl.Append(id)).ToHttpResponseAsync();
        }
    }
}
