/*
 * Manages licenses held by users. Per-user calls go under api/userlicenses/users/{userId}, the
 * validation check goes to that path plus validate, and a collection-wide query goes to
 * api/userlicenses with optional filters. Every call is sent through the injected IHttpClient and
 * converted by ToHttpResponseAsync into a typed HttpResponse. All URLs derive from a base address
 * fixed at construction from the environment table.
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
    public class UserLicensesApi : IUserLicensesApi
    {
        private readonly IHttpClient _httpClient;
        private readonly Uri _baseUri;

        /// <summary>
        /// The collection-wide URL, used only by GetAllAsync; the per-user helpers below repeat the
        /// same prefix with the user id inserted.
        /// </summary>
        private Uri ApiUrl => new Uri($"{_baseUri}api/userlicenses");
        private Uri ApiUrlUserPath(Guid userId) => new Uri($"{_baseUri}api/userlicenses/users/{userId}");
        private Uri ApiUrlValidateLicensePath(Guid userId) => new Uri($"{_baseUri}api/userlicenses/users/{userId}/validate");

        /// <summary>
        /// Resolves the environment once and chains to the other constructor, which throws
        /// KeyNotFoundException if the environment is not in the table.
        /// </summary>
        public UserLicensesApi(IHttpClient httpClient, ITargetEnvironmentResolver targetEnvironmentResolver) : this(httpClient, targetEnvironmentResolver.TargetEnvironment)
        {
        }

        public UserLicensesApi(IHttpClient httpClient, TargetEnvironment targetEnvironment)
        {
            _httpClient = httpClient;
            _baseUri = AuthorizationServiceBaseUrls.GetBaseUrl(targetEnvironment);
        }

        /// <summary>
        /// Get all of a user's licenses
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public Task<HttpResponse<IEnumerable<UserLicenseResponseDto>>> GetAsync(Guid userId)
        {
            return _httpClient.GetAsync(ApiUrlUserPath(userId)).ToHttpResponseAsync<IEnumerable<UserLicenseResponseDto>>();
        }

        /// <summary>
        /// Get a user's license by Id
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="licenseId"></param>
        /// <returns></returns>
        Task<HttpResponse<UserLicenseResponseDto>> IUserLicensesApi.GetByIdAsync(Guid userId, Guid licenseId)
        {
            // Because this is an explicit interface implementation, callers must hold an
            // IUserLicensesApi reference to reach it. The license id is appended after the user's
            // path.
            return _httpClient.GetAsync(ApiUrlUserPath(userId).Append(licenseId))
                .ToHttpResponseAsync<UserLicenseResponseDto>();
        }

        /// <summary>
        /// Check if a user has a particular License
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public Task<HttpResponse<UserLicenseResponseDto>> GetValidByNameAsync(Guid userId, string name)
        {
            QueryParameters parameters = new QueryParameters();
            // The license name goes into the query string through the lambda overload, not with an
            // explicit key as the filters in GetAllAsync are.
            parameters.Add(() => name);
            return _httpClient.GetAsync(ApiUrlValidateLicensePath(userId).Append(parameters)).ToHttpResponseAsync<UserLicenseResponseDto>();
        }

        /// <summary>
        /// Add a new User License
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        public Task<HttpResponse<UserLicenseResponseDto>> AddAsync(Guid userId, UserLicensePostDto dto)
        {
            // Create posts the dto to the user's path with no license id, so the user id alone
            // selects where the license is added.
            return _httpClient.PostAsync(ApiUrlUserPath(userId), dto).ToHttpResponseAsync<UserLicenseResponseDto>();
        }

        /// <summary>
        /// Update a User License
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="licenseId"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        public Task<HttpResponse<UserLicenseResponseDto>> UpdateAsync(Guid userId, Guid licenseId, UserLicensePatchDto dto)
        {
            return _httpClient.PatchAsync(ApiUrlUserPath(userId).Append(licenseId), dto).ToHttpResponseAsync<UserLicenseResponseDto>();
        }

        /// <summary>
        /// Delete a User license
        /// </summary>
        /// <returns></returns>
        public Task<HttpResponse> DeleteAsync(Guid userId, Guid licenseId)
        {
            return _httpClient.DeleteAsync(ApiUrlUserPath(userId).Append(licenseId)).ToHttpResponseAsync();
        }

        /// <summary>
        /// Get all Licenses
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public Task<HttpResponse<IEnumerable<UserLicenseResponseDto>>> GetAllAsync(
            Guid? organizationId = null,
            LicenseStatus? status = null)
        {
            var parameters = new QueryParameters();
            if (organizationId != null)
                parameters.Add("organizationId", organizationId);
            // Each filter is added only when supplied, so with both null the request carries no
            // query parameters from this method. The status enum is cast to int, so the query
            // carries its number rather than its name: a member whose underlying value is 2 is
            // sent as status=2, with the key taken from nameof(status).
            if (status != null)
                parameters.Add(nameof(status), (int)status);


            return _httpClient.GetAsync(ApiUrl.Append(parameters)).ToHttpResponseAsync<IEnumerable<UserLicenseResponseDto>>();
        }
    }
}
