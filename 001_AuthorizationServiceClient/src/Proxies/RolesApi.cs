/*
 * Gives typed access to the roles resource: list, read, create, update and delete. Each call is
 * built from the api/roles URL under the environment's base address and sent with the injected
 * IHttpClient. Results come back as HttpResponse objects from ToHttpResponseAsync, and the base
 * address is chosen once per instance.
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
    public class RolesApi : IRolesApi
    {
        private readonly IHttpClient _httpClient;
        private readonly Uri _baseUri;

        /// <summary>
        /// Chained to the environment constructor, so both constructors end in the same lookup and
        /// field setup.
        /// </summary>
        public RolesApi(IHttpClient httpClient, ITargetEnvironmentResolver targetEnvironmentResolver) : this(httpClient, targetEnvironmentResolver.TargetEnvironment)
        {
        }

        /// <summary>
        /// Get list of all roles
        /// </summary>
        /// <returns></returns>
        public Task<HttpResponse<IEnumerable<RoleResponseDto>>> GetAsync()
        {
            return _httpClient.GetAsync(ApiUrl).ToHttpResponseAsync<IEnumerable<RoleResponseDto>>();
        }

        public RolesApi(IHttpClient httpClient, TargetEnvironment targetEnvironment)
        {
            _httpClient = httpClient;
            // Throws KeyNotFoundException for an environment that has no entry in the table.
            _baseUri = AuthorizationServiceBaseUrls.GetBaseUrl(targetEnvironment);
        }

        /// <summary>
        /// Get one role
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Task<HttpResponse<RoleResponseDto>> GetByIdAsync(Guid id)
        {
            return _httpClient.GetAsync(ApiUrl.Append(id)).ToHttpResponseAsync<RoleResponseDto>();
        }

        /// <summary>
        /// Add a new role
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public Task<HttpResponse<RoleResponseDto>> AddAsync(RolePostDto dto)
        {
            // Create posts to the collection URL itself; no id is appended, since the dto alone
            // describes the new role.
            return _httpClient.PostAsync(ApiUrl, dto).ToHttpResponseAsync<RoleResponseDto>();
        }

        /// <summary>
        /// Update a role
        /// </summary>
        /// <param name="roleId"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        public Task<HttpResponse<RoleResponseDto>> UpdateAsync(Guid roleId, RolePatchDto dto)
        {
            return _httpClient.PatchAsync(ApiUrl.Append(roleId), dto).ToHttpResponseAsync<RoleResponseDto>();
        }

        /// <summary>
        /// Delete a role
        /// </summary>
        /// <param name="roleId"></param>
        /// <returns></returns>
        public Task<HttpResponse> DeleteAsync(Guid roleId)
        {
            return _httpClient.DeleteAsync(ApiUrl.Append(roleId)).ToHttpResponseAsync();
        }

        /// <summary>
        /// Declared after the methods but evaluated on each call. The base's trailing slash,
        /// present when the base has no path, keeps api/roles as a separate path segment.
        /// </summary>
        private Uri ApiUrl => new Uri($"{_baseUri}api/roles");
    }
}
