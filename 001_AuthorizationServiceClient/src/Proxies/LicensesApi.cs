/*
 * Wraps the licenses resource of the authorization service as typed calls. Each method builds a
 * URL under the licenses path, sends it through the injected IHttpClient and turns the reply into
 * a typed HttpResponse with ToHttpResponseAsync. The base address is looked up once, when the
 * object is built, from the environment-to-URL table. Every request URL is derived from that base
 * afresh, so the instance keeps no per-request state.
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
    public class LicensesApi : ILicensesApi
    {
        private readonly IHttpClient _httpClient;
        private readonly Uri _baseUri;

        /// <summary>
        /// Reads the resolver's environment only once, here, so later changes to the resolver do
        /// not move an existing instance to another host.
        /// </summary>
        public LicensesApi(IHttpClient httpClient, ITargetEnvironmentResolver targetEnvironmentResolver) : this(httpClient, targetEnvironmentResolver.TargetEnvironment)
        {
        }

        public LicensesApi(IHttpClient httpClient, TargetEnvironment targetEnvironment)
        {
            _httpClient = httpClient;
            // The dictionary lookup throws KeyNotFoundException when the environment has no entry
            // in the table, so an unmapped environment fails at construction rather than at the
            // first request.
            _baseUri = AuthorizationServiceBaseUrls.GetBaseUrl(targetEnvironment);
        }


        /// <summary>
        /// Get list of all licenses
        /// </summary>
        /// <returns></returns>
        public Task<HttpResponse<IEnumerable<LicenseResponseDto>>> GetAsync(
            Guid? organizationId = null)
        {
            var parameters = new QueryParameters();
            // Without an organizationId, this method adds nothing to the query string, and the
            // request goes out with no filter.
            if (organizationId != null)
                parameters.Add("organizationId", organizationId);

            return _httpClient.GetAsync(ApiUrl.Append(parameters)).ToHttpResponseAsync<IEnumerable<LicenseResponseDto>>();
        }

        /// <summary>
        /// Get one License
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Task<HttpResponse<LicenseResponseDto>> GetByIdAsync(Guid id)
        {
            return _httpClient.GetAsync(ApiUrl.Append(id)).ToHttpResponseAsync<LicenseResponseDto>();
        }

        /// <summary>
        /// Add a new License
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public Task<HttpResponse<LicenseResponseDto>> AddAsync(LicensePostDto dto)
        {
            return _httpClient.PostAsync(ApiUrl, dto).ToHttpResponseAsync<LicenseResponseDto>();
        }

        /// <summary>
        /// Update a license
        /// </summary>
        /// <param name="licenseId"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        public Task<HttpResponse<LicenseResponseDto>> UpdateAsync(Guid licenseId, LicensePatchDto dto)
        {
            return _httpClient.PatchAsync(ApiUrl.Append(licenseId), dto).ToHttpResponseAsync<LicenseResponseDto>();
        }

        /// <summary>
        /// Delete a License
        /// </summary>
        /// <param name="licenseId"></param>
        /// <returns></returns>
        public Task<HttpResponse> DeleteAsync(Guid licenseId)
        {
            return _httpClient.DeleteAsync(ApiUrl.Append(licenseId)).ToHttpResponseAsync();
        }

        /// <summary>
        /// A base with no path prints with a trailing slash, so the interpolation yields base plus
        /// api/licenses with a single separator. A new Uri is built on every access.
        /// </summary>
        private Uri ApiUrl => new Uri($"{_baseUri}api/licenses");
    }
}
