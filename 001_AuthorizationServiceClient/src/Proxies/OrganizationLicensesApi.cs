/*
 * Links licenses to organizations. Each call targets the license's organizations collection with
 * the organization id appended, goes through the shared IHttpClient and returns a typed
 * HttpResponse. The base address is fixed for each instance from the environment table at
 * construction.
 */
using System;
using System.Threading.Tasks;
using AuthorizationService.Contract;
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Infrastructure.Http.Core;
using EvveTra.Infrastructure.Http.Proxy;

namespace AuthorizationService.Client.Proxies
{
    public class OrganizationLicensesApi : IOrganizationLicensesApi
    {
        private readonly IHttpClient _httpClient;
        private readonly Uri _baseUri;

        /// <summary>
        /// The license id goes into the path, and the collection segment ends in a slash before the
        /// callers below append the organization id.
        /// </summary>
        private Uri ApiUrl(Guid licenseId) => new Uri($"{_baseUri}api/licenses/{licenseId}/organizations/");

        public OrganizationLicensesApi(IHttpClient httpClient, ITargetEnvironmentResolver targetEnvironmentResolver) : this(httpClient, targetEnvironmentResolver.TargetEnvironment)
        {
        }

        public OrganizationLicensesApi(IHttpClient httpClient, TargetEnvironment targetEnvironment)
        {
            _httpClient = httpClient;
            _baseUri = AuthorizationServiceBaseUrls.GetBaseUrl(targetEnvironment);
        }
        /// <summary>
        /// This is an explicit interface implementation, so it can be reached only through an
        /// IOrganizationLicensesApi reference, not through a variable typed as the class.
        /// </summary>
        Task<HttpResponse<LicenseResponseDto>> IOrganizationLicensesApi.GetByIdAsync(Guid organizationId, Guid licenseId)
        {
            return _httpClient.GetAsync(ApiUrl(licenseId).Append(organizationId))
                .ToHttpResponseAsync<LicenseResponseDto>();
        }

        /// <summary>
        /// Add a new License to an organization
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="licenseId"></param>
        /// <returns></returns>
        public Task<HttpResponse> AddAsync(Guid organizationId, Guid licenseId)
        {
            // The POST carries no body; the link is expressed entirely by the two ids in the URL.
            return _httpClient.PostAsync(ApiUrl(licenseId).Append(organizationId)).ToHttpResponseAsync();
        }

        /// <summary>
        /// Delete a License from an organization
        /// </summary>
        /// <param name="organizationId"></param>
        /// <returns></returns>
        public Task<HttpResponse> DeleteAsync(Guid organizationId, Guid licenseId)
        {
            return _httpClient.DeleteAsync(ApiUrl(licenseId).Append(organizationId)).ToHttpResponseAsync();
        }
    }
}
