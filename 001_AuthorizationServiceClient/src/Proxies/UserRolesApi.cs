using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AuthorizationService.Contract;
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Infrastructure.Http.Core;
using EvveTra.Infrastructure.Http.Proxy;

namespace AuthorizationService.Client.Proxies
{
    public class UserRolesApi : IUserRolesApi
    {
        private readonly IHttpClient _httpClient;
        private readonly Uri _baseUri;

        /// <summary>
        /// Roles hang under the user: api/users/{userId}/roles, and single roles append {roleId}.
        /// </summary>
        private Uri ApiUrl(Guid userId) => new Uri($"{_baseUri}api/users/{userId}/roles");

        /// <summary>
        /// Resolves the environment once at construction; the base address stays fixed for this
        /// instance.
        /// </summary>
        public UserRolesApi(IHttpClient httpClient, ITargetEnvironmentResolver targetEnvironmentResolver) : this(httpClient, targetEnvironmentResolver.TargetEnvironment)
        {
        }

        public UserRolesApi(IHttpClient httpClient, TargetEnvironment targetEnvironment)
        {
            _httpClient = httpClient;
            _baseUri = AuthorizationServiceBaseUrls.GetBaseUrl(targetEnvironment);
        }


        /// <summary>
        /// Get all roles associated with a user
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public Task<HttpResponse<IEnumerable<RoleResponseDto>>> GetRolesByUserAsync(Guid userId)
        {
            // Returns the roles assigned to the user, not the full role catalogue.
            return _httpClient.GetAsync(ApiUrl(userId)).ToHttpResponseAsync<IEnumerable<RoleResponseDto>>();
        }

        /// <summary>
        /// Get a role associated with a user by Id
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="roleId"></param>
        /// <returns></returns>
        public Task<HttpResponse<RoleResponseDto>> GetByIdAsync(Guid userId, Guid roleId)
        {
            // Produces api/users/{userId}/roles/{roleId}, the same path used to assign and remove.
            return _httpClient.GetAsync(ApiUrl(userId).Append(roleId)).ToHttpResponseAsync<RoleResponseDto>();
        }

        /// <summary>
        /// Add a new role to a user
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="roleId"></param>
        /// <returns></returns>
        public Task<HttpResponse> AddAsync(Guid userId, Guid roleId)
        {
            // Posts with no body; the user and role ids in the path alone identify the assignment.
            return _httpClient.PostAsync(ApiUrl(userId).Append(roleId)).ToHttpResponseAsync();
        }

        /// <summary>
        /// Remove a role from a user
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="roleId"></param>
        /// <returns></returns>
        public Task<HttpResponse> DeleteAsync(Guid userId, Guid roleId)
        {
            // Removes only the assignment between the user and the role, using the same path as
            // the add call.
            return _httpClient.DeleteAsync(ApiUrl(userId).Append(roleId)).ToHttpResponseAsync();
        }
    }
}
